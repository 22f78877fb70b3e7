using System.Collections.Generic;
using Privobex.BuildMaster.Data.Tables;

namespace Privobex.BuildMaster.Web.Controls.Extensions.Internal
{
    /// <summary>
    /// Custom context for IActionEditor controls.
    /// </summary>
    public sealed class ActionEditorContext : ExtensionEditorContext
    {
        /// <summary>
        /// Initializes a new instance of the ActionEditorContext class.
        /// </summary>
        /// <param name="plan">Action group being edited.</param>
        /// <param name="planActions">Actions in the action group being edited.</param>
        /// <param name="server">Server to run action on.</param>
        /// <param name="providerId">Provider ID that is used to perform the action.</param>
        /// <param name="serverVariableName">Server name variable ($Target or $TargetServerName).</param>
        /// <param name="applicationId">Application id to run the action for.</param>
        /// <param name="environmentId">Environment id to run the action for.</param>
        public ActionEditorContext(DeploymentPlanActionGroups_Extended plan, IEnumerable<ActionGroupActions_Extended> planActions, Data.Tables.Servers server, int? providerId, string serverVariableName, int? applicationId, int? environmentId)
        {
            // All values are stored as passed, without null checks; PlanActions keeps the caller's
            // sequence and is not copied.
            this.Plan = plan;
            this.PlanActions = planActions;
            this.Server = server;
            this.ServerVariableName = serverVariableName;
            this.ProviderId = providerId;
            this.ApplicationId = applicationId;
            this.EnvironmentId = environmentId;
        }

        /// <summary>
        /// Action group being edited.
        /// </summary>
        public DeploymentPlanActionGroups_Extended Plan { get; private set; }
        /// <summary>
        /// Actions in the action group being edited.
        /// </summary>
        public IEnumerable<ActionGroupActions_Extended> PlanActions { get; private set; }
        /// <summary>
        /// Server to run action on.
        /// </summary>
        public Data.Tables.Servers Server { get; private set; }
        /// <summary>
        /// Provider ID that is used to perform the action.
        /// </summary>
        public int? ProviderId { get; private set; }
        /// <summary>
        /// Server name variable ($Target or $TargetServerName).
        /// </summary>
        public string ServerVariableName { get; private set; }
        /// <summary>
        /// Application id to run the action for.
        /// </summary>
        public int? ApplicationId { get; private set; }
        /// <summary>
        /// Environment id to run the action for.
        /// </summary>
        public int? EnvironmentId { get; private set; }
    }
}
