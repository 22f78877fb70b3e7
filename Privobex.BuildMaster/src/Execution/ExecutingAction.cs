/*
 * Serializable holder for one action's configuration string, which the constructor stores as
 * given; ExecutingActionGroup uses it for its previous, current and next actions.
 */
using System;
using Privobex.ExecutionEngine;
using Privobex.BuildMaster.Deployment;

namespace Privobex.BuildMaster.Execution
{
    /// <summary>
    /// Represents an executing action within a deployment.
    /// </summary>
    [Serializable]
    public sealed class ExecutingAction
    {
        public ExecutingAction(string actionConfiguration)
            : base()
        {
            this.ActionConfiguration = actionConfiguration;
        }

        public string ActionConfiguration { get; private set; }
    }
}
