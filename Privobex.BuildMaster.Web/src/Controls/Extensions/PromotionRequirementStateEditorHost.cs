/*
 * Loads a promotion requirement's saved state for one build and environment into an extension
 * editor, and writes the edited state back. Initialize must run first. It finds the release's
 * workflow, builds the editor context and reads the requirement's configuration. It then loads
 * either the stored state or, when none is stored, an initial state taken from the requirement
 * extension. SaveExtension writes the edited state back with the same context and sequence, and
 * CreateEditorContext hands that context to the base host.
 */
using System;
using System.Linq;
using System.Web.UI;
using System.Web.UI.WebControls;

using Privobex.BuildMaster.Data;
using static Privobex.BuildMaster.Data.Domains;
using Privobex.BuildMaster.Data.Tables;
using Privobex.BuildMaster.Extensibility.PromotionRequirements;
using Privobex.BuildMaster.Security;
using Privobex.BuildMaster.Web.Controls;
using Privobex.BuildMaster.Web.Controls.Extensions.Internal;
using Privobex.BuildMaster.Web.Controls.Promotions;
using Privobex.BuildMaster.Web.Rendering;
using Privobex.Data;
using Privobex.Diagnostics;
using PromotionContext = Privobex.Extensibility.PromotionRequirements.PromotionContext;

namespace Privobex.BuildMaster.Web.Controls.Extensions
{
    public sealed class PromotionRequirementStateEditorHost : ExtensionEditorHostBase<PromotionRequirementStateBase>
    {
        private PromotionRequirementStateEditorContext context;
        private int promotionRequirementSeq;

        protected override string FriendlyExtensionComponentName { get { return "State"; } }

        public void Initialize (int applicationId, string releaseNumber, string buildNumber, int environmentId, int promotionRequirementSeq)
        {
            // First throws if the release is not found; the workflow id is needed because the
            // requirement is looked up by workflow, environment and sequence.
            int workflowId = StoredProcs.Releases_GetRelease (applicationId, releaseNumber).Execute().Releases_Extended.First().Workflow_Id;
            context = new PromotionRequirementStateEditorContext (environmentId, applicationId, releaseNumber, buildNumber);
            this.promotionRequirementSeq = promotionRequirementSeq;

            var promotionRequirement = StoredProcs.PromotionRequirements_GetPromotionRequirement (workflowId, environmentId, promotionRequirementSeq).Execute();
            if (promotionRequirement == null)
                throw new ArgumentException ("Promotion requirement not found.");

            PromotionRequirementBase requirementExtension = (PromotionRequirementBase)Util.Persistence.DeserializeFromPersistedObjectXml (promotionRequirement.PromotionRequirement_Configuration);

            var requirementStatus = StoredProcs.PromotionRequirements_GetPromotionRequirementStatus (applicationId, releaseNumber, buildNumber, environmentId, promotionRequirementSeq).Execute().FirstOrDefault();
            // A null status means no state is stored yet for this build and environment.
            if (requirementStatus == null) {
                // pull out initial state
                var stateManager = (IPromotionRequirementStateManager)requirementExtension;
                InitializeExistingInstance (stateManager.GetInitialState (new PromotionContext (context.ApplicationId, context.ReleaseNumber, context.BuildNumber, null, context.EnvironmentId)));
            } else {
                InitializeExisting (requirementStatus.PromotionRequirementState_Configuration);
            }
        }

        protected override void SaveExtension()
        {
            // Every save marks the status InProgress, whatever it was before, and stores the
            // extension's ToString text next to its serialized XML.
            StoredProcs.PromotionRequirements_SetPromotionRequirementStatus (context.ApplicationId, context.ReleaseNumber, context.BuildNumber, context.EnvironmentId, promotionRequirementSeq, PromotionRequirementStatus.InProgress, Extension.ToString(), Util.Persistence.SerializeToPersistedObjectXml (Extension)).Execute ();
        }

        protected override Internal.ExtensionEditorContext CreateEditorContext()
        {
            // Returns null if Initialize has not been called.
            return context;
        }
    }
}
