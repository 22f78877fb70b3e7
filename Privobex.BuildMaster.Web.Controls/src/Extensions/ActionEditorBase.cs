using System;
using System.Collections.Generic;
using System.Linq;
using Privobex.BuildMaster.Data;
using Privobex.BuildMaster.Data.Tables;
using Privobex.BuildMaster.Extensibility.Actions;
using Privobex.BuildMaster.Web.Controls.Extensions.Internal;

namespace Privobex.BuildMaster.Web.Controls.Extensions
{
    /// <summary>
    /// Base class for all legacy action editors.
    /// </summary>
    public abstract class ActionEditorBase : ExtensionEditorBase<ActionBase>
    {
        /// <summary>
        /// Lazy so the deployable lookup runs at most once per editor and only after SetEditContext
        /// has filled Plan and ApplicationId; reading DeployableId before that caches 0.
        /// </summary>
        private Lazy<int> getDeployableId;

        /// <summary>
        /// Initializes a new instance of the ActionEditorBase class.
        /// </summary>
        protected ActionEditorBase()
        {
            this.getDeployableId = new Lazy<int>(
                () =>
                {
                    // Without a plan, a deployable name or a positive application ID there is
                    // nothing to match, so the ID is 0.
                    if (this.Plan != null && !string.IsNullOrEmpty(this.Plan.Deployable_Name) && this.ApplicationId > 0)
                    {
                        // A plan with no referenced application looks in the application's own
                        // deployables; otherwise the imported ones are searched.
                        if (!this.Plan.Referenced_Application_Id.HasValue)
                        {
                            // Names match ignoring case and the first match wins; casting to int?
                            // lets "no match" become null and then 0 instead of a real ID of 0.
                            return (DB.Applications_GetDeployables(this.ApplicationId).Where(d => string.Equals(d.Deployable_Name, this.Plan.Deployable_Name, StringComparison.OrdinalIgnoreCase)).Select(d => (int?)d.Deployable_Id).FirstOrDefault()) ?? 0;
                        }
                        else
                        {
                            return (DB.Applications_GetImportedDeployables(this.ApplicationId).Where(d => string.Equals(d.Deployable_Name, this.Plan.Deployable_Name, StringComparison.OrdinalIgnoreCase)).Select(d => (int?)d.Deployable_Id).FirstOrDefault()) ?? 0;
                        }
                    }
                    else
                    {
                        // Zero stands for "no deployable" throughout, just as ServerId gives 0
                        // when there is no server.
                        return 0;
                    }
                }
            );
        }

        /// <summary>
        /// Returns true if the editor should display the source directory; otherwise false.
        /// </summary>
        public virtual bool DisplaySourceDirectory { get { return false; } }
        /// <summary>
        /// Returns true if the editor should display the target directory; otherwise false.
        /// </summary>
        public virtual bool DisplayTargetDirectory { get { return false; } }
        /// <summary>
        /// Returns true if the editor should display the working directory; otherwise false.
        /// </summary>
        public virtual bool DisplayWorkingDirectory { get { return false; } }
        /// <summary>
        /// Returns true if the editor should display the timeout; otherwise false.
        /// </summary>
        public virtual bool DisplayTimeout { get { return true; } }

        /// <summary>
        /// Gets the label used for the server field.
        /// </summary>
        public virtual string ServerLabel { get { return "Server:"; } }
        /// <summary>
        /// Gets the label used for the source directory field.
        /// </summary>
        public virtual string SourceDirectoryLabel { get { return "Source directory:"; } }
        /// <summary>
        /// Gets the label used for the target directory field.
        /// </summary>
        public virtual string TargetDirectoryLabel { get { return "Target directory:"; } }

        /// <summary>
        /// Gets a value indicating the current deployment plan.
        /// </summary>
        protected DeploymentPlanActionGroups_Extended Plan { get; private set; }
        /// <summary>
        /// Gets the list of actions in the current deployment plan.
        /// </summary>
        protected IEnumerable<ActionGroupActions_Extended> PlanActions { get; private set; }
        /// <summary>
        /// Gets a value indicating the current server.
        /// </summary>
        protected Data.Tables.Servers Server { get; private set; }

        /// <summary>
        /// Gets the ID of the current deployment plan.
        /// </summary>
        protected int PlanId { get { return this.Plan.ActionGroup_Id; } }
        /// <summary>
        /// Gets the ID of the current deployable.
        /// </summary>
        protected int DeployableId { get { return this.getDeployableId.Value; } }
        /// <summary>
        /// Gets the current environment ID.
        /// </summary>
        protected int EnvironmentId { get; private set; }
        /// <summary>
        /// Gets the current plan sequence order.
        /// </summary>
        protected int PlanSequence { get { return this.Plan.DeploymentPlanActionGroup_Sequence; } }
        /// <summary>
        /// Gets the current application ID.
        /// </summary>
        protected int ApplicationId { get; private set; }
        /// <summary>
        /// Gets the ID of the current server.
        /// </summary>
        protected int ServerId { get { return (this.Server != null) ? this.Server.Server_Id : 0; } }
        /// <summary>
        /// Gets the ID of the current source control provider.
        /// </summary>
        protected int? ProviderId { get; private set; }

        /// <summary>
        /// Not sealed, unlike the issue tracker editor, so subclasses may extend this; an override
        /// should still call it so the properties get set.
        /// </summary>
        internal override void SetEditContext(ExtensionEditorContext context)
        {
            // A direct cast, so a context of another type throws InvalidCastException and a null
            // context throws NullReferenceException on the next line.
            var c = (ActionEditorContext)context;

            this.Plan = c.Plan;
            this.PlanActions = c.PlanActions;
            this.Server = c.Server;
            this.ProviderId = c.ProviderId;
            // Missing application or environment IDs become 0, which makes the deployable lookup
            // return 0.
            this.ApplicationId = c.ApplicationId ?? 0;
            this.EnvironmentId = c.EnvironmentId ?? 0;
        }
    }
}
