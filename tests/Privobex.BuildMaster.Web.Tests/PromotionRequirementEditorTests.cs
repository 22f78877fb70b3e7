using System.Linq;
using Privobex.BuildMaster.Data;
using Privobex.BuildMaster.Extensibility.PromotionRequirements;
using Privobex.BuildMaster.Web.Controls.Extensions;
using Privobex.Data;
using Privobex.Extensibility.PromotionRequirements;
using Privobex.Serialization;
using Xunit;

namespace Privobex.BuildMaster.Web.Tests
{
    /// <summary>The older workflow pages' promotion requirement editor, on the schema's database.</summary>
    public class PromotionRequirementEditorTests
    {
        /// <summary>A requirement with nothing to edit, which the editor saves as soon as it is created.</summary>
        [PromotionRequirementsProperties("Always Met", "Needs nothing.")]
        public sealed class AlwaysMetRequirement : PromotionRequirementBase
        {
            public override bool IsMet(PromotionContext context) => true;
            public override string ToString() => "Always met";
        }

        /// <summary>The requirement is saved at once, and the page's saved handler, attached before the host is initialized, is given it.</summary>
        [Fact]
        public void ANewRequirementIsSavedLastInTheWorkflowStep()
        {
            var name = "preq " + System.Guid.NewGuid().ToString("N");
            var appId = DB.Applications_CreateApplication(name);
            var environmentId = DB.Environments_CreateOrUpdateEnvironment(Environment_Name: name);
            var workflowId = StoredProcs.Workflows_CreateOrUpdateWorkflow(null, appId, "Standard", YNIndicator.Yes, null, null, null, null, null, null, null).Execute();
            StoredProcs.Workflows_CreateOrUpdateWorkflowStep(workflowId, environmentId).ExecuteNonQuery();

            PromotionRequirementBase handed = null;
            var host = new PromotionRequirementEditorHost();
            host.ExtensionSaved += (s, e) => handed = e.Extension;

            host.Initialize(workflowId.Value, environmentId.Value, typeof(AlwaysMetRequirement));

            var saved = Assert.Single(StoredProcs.PromotionRequirements_GetPromotionRequirements(workflowId, environmentId).Execute());
            Assert.Equal((1, "Always Met", "Always met"), (saved.PromotionRequirement_Sequence, saved.PromotionRequirement_Name, saved.PromotionRequirement_Description));
            Assert.IsType<AlwaysMetRequirement>(Persistence.DeserializeFromPersistedObjectXml(saved.PromotionRequirement_Configuration));
            Assert.IsType<AlwaysMetRequirement>(handed);
        }
    }
}
