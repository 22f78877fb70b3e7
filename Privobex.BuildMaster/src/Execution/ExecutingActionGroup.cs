/*
 * Serializable snapshot of where execution stands in an action sequence: the action before, the
 * one running and the one after. Any of the three may be null, because the constructor stores the
 * arguments unchecked.
 */
using System;
using Privobex.BuildMaster.Deployment;

namespace Privobex.BuildMaster.Execution
{
    /// <summary>
    /// Represents an executing action group within an executing promotion or deployment.
    /// </summary>
    [Serializable]
    public sealed class ExecutingActionGroup
    {
        public ExecutingActionGroup(ExecutingAction previousAction, ExecutingAction currentAction, ExecutingAction nextAction)
            : base()
        {
            this.PreviousAction = previousAction;
            this.CurrentAction = currentAction;
            this.NextAction = nextAction;
        }

        public ExecutingAction PreviousAction { get; private set; }
        public ExecutingAction CurrentAction { get; private set; }
        public ExecutingAction NextAction { get; private set; }
    }
}
