/*
 * Serializable snapshot of a plan's progress, made of an integer progress value and a read-only
 * list of action groups. The three constructors cover many groups, exactly one group, or none, and
 * each one fixes the list at construction.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Privobex.BuildMaster.Deployment.Planning;

namespace Privobex.BuildMaster.Execution
{
    /// <summary>
    /// Represents an executing plan within an executing promotion or deployment.
    /// </summary>
    [Serializable]
    public sealed class ExecutingDeploymentPlan
    {
        public ExecutingDeploymentPlan(IEnumerable<ExecutingActionGroup> actionGroups, int progress)
            : base()
        {
            if (actionGroups == null)
                throw new ArgumentNullException("actionGroups");

            // ToList copies the sequence, so later changes to the caller's collection do not show
            // in ActionGroups; the input is enumerated once here.
            this.ActionGroups = actionGroups.ToList().AsReadOnly();
            this.Progress = progress;
        }
        public ExecutingDeploymentPlan(ExecutingActionGroup actionGroup, int progress)
            : base()
        {
            if (actionGroup == null)
                throw new ArgumentNullException("actionGroup");

            this.ActionGroups = new List<ExecutingActionGroup>(new ExecutingActionGroup[] { actionGroup }).AsReadOnly();
            this.Progress = progress;
        }
        /// <summary>
        /// Needs no argument check; ActionGroups is an empty list, never null.
        /// </summary>
        public ExecutingDeploymentPlan(int progress)
        {
            this.ActionGroups = new List<ExecutingActionGroup>().AsReadOnly();
            this.Progress = progress;
        }

        public System.Collections.ObjectModel.ReadOnlyCollection<ExecutingActionGroup> ActionGroups { get; private set; }
        public int Progress { get; private set; }
    }
}
