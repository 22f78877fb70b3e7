/*
 * Converts one legacy deployment plan into a new script-based plan from a modal dialog. A lazily
 * built list of every pipeline stage target that references the legacy plan is shared by two
 * readers. The privilege checks use it to test each scope that uses the plan, and page building
 * uses it to preselect an application. Page building also imports the legacy plan and shows its
 * import log. On postback it creates a deployment plan from the converted script under the chosen
 * name and application, then closes the modal.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Web.UI.WebControls;
using Privobex.BuildMaster.Data;
using Privobex.BuildMaster.Web.Security;
using Privobex.BuildMaster.Web.WebApplication.Controls;
using Privobex.BuildMaster.Extensibility.LegacyPlanImporter;
using Privobex.Security;
using Privobex.Serialization;
using Privobex.Web.Controls;
using Privobex.Web.Controls.ButtonLinks;
using Privobex.Web.Controls.Layout;
using Privobex.Web.Controls.SimpleHtml;
using Privobex.Web.HttpArgs;
using Privobex.Web.PageFree;
using D = Privobex.BuildMaster.Data.Domains;

namespace Privobex.BuildMaster.Web.WebApplication.Pages.Plans
{
    using Pipelines = Privobex.BuildMaster.Pipelines;
    using PlanImporter = Privobex.BuildMaster.Extensibility.LegacyPlanImporter.PlanImporter;

    [ModalPage(MinimumWidth = 720, MinimumHeight = 600)]
    [PageTitle("Convert Deployment Plan to OtterScript")]
    [CanonicalUrl("/plans/convert-to-otterscript")]
    internal sealed class ConvertPlanToOtterScriptPage : BuildMasterSimplePage, IPrivilegesValidator
    {
        /// <summary>
        /// Built at most once per page instance, because both ValidatePrivileges and
        /// CreateChildControls read it and each build deserializes every pipeline.
        /// </summary>
        private Lazy<List<PlanUsage>> getPlanUsage;

        public ConvertPlanToOtterScriptPage()
        {
            this.getPlanUsage = new Lazy<List<PlanUsage>>(this.GetPlanUsage);
        }

        [QueryStringArgument]
        public int DeploymentPlanId { get; set; }
        [QueryStringArgument(IsOptional = true)]
        public string DefaultPlanName { get; set; }
        [QueryStringArgument(IsOptional = true)]
        public int? ApplicationId { get; set; }

        public static string BuildUrl(int deploymentPlanId, string defaultPlanName = null, int? applicationId = null)
        {
            // A legacy-style name is dropped, so the dialog falls back to its generated default
            // name instead of offering "LEGACY::..." as the new plan's name.
            if (defaultPlanName?.StartsWith("LEGACY::") == true) defaultPlanName = null;
            return HttpArgumentProvider.BuildUrl<ConvertPlanToOtterScriptPage>(
                Arg("DeploymentPlanId", deploymentPlanId),
                Arg("DefaultPlanName", defaultPlanName),
                Arg("ApplicationId", applicationId)
            );
        }

        /// <summary>
        /// Checks DeploymentPlanDesigner for every scope that uses the plan: globally once if any
        /// using pipeline has no application, then once per distinct application. If no pipeline
        /// uses the plan, it is checked in the plan's own application, or globally when it has none.
        /// </summary>
        public void ValidatePrivileges()
        {
            // Sorted and deduplicated, so several pipelines in the same application cause only one
            // check for it.
            var applicationIds = new SortedSet<int>(); ;
            bool globalPlanUsed = false;
            foreach (var plan in this.getPlanUsage.Value)
            {
                if (plan.ApplicationId == null)
                {
                    globalPlanUsed = true;
                }
                else
                {
                    applicationIds.Add(plan.ApplicationId.Value);
                }
            }

            if (globalPlanUsed)
            {
                WebUserContext.ValidatePrivileges(BuildMasterSecuredTask.DeploymentPlanDesigner, null, null, null, null);
            }
            else if (applicationIds.Count == 0)
            {
                // Reached only when no pipeline references the plan. If the plan has no
                // application entry, ownApplicationId is null and the check is made without an
                // application.
                var ownApplicationId = DB.Plans_GetDeploymentPlans(true).ApplicationDeploymentPlans.FirstOrDefault(a => a.DeploymentPlan_Id == this.DeploymentPlanId)?.Application_Id;
                WebUserContext.ValidatePrivileges(BuildMasterSecuredTask.DeploymentPlanDesigner, null, ownApplicationId, null, null);
            }
            foreach (var applicationId in applicationIds)
            {
                WebUserContext.ValidatePrivileges(BuildMasterSecuredTask.DeploymentPlanDesigner, null, applicationId, null, null);
            }
        }

        protected override void CreateChildControls()
        {
            // The import runs on every page build, including the postback, and the Click handler
            // below captures this result's script.
            var plan = PlanImporter.ImportPlan(this.DeploymentPlanId);

            var txtName = new ValidatingTextBox
            {
                DefaultText = this.DefaultPlanName ?? ("ImportedPlan" + this.DeploymentPlanId)
            };

            // For example, usages in applications 3, 3 and 5 give [3, 5], so nothing is
            // preselected, while usages only in 3 give [3] and 3 is chosen. An explicit
            // ApplicationId query argument overrides this.
            var desiredAppIds = this.getPlanUsage.Value.Where(u => u.ApplicationId != null).Select(u => u.ApplicationId).Distinct().ToList();
            var appId = this.ApplicationId ?? (desiredAppIds.Count == 1 ? desiredAppIds[0] : null);
            var ddlApplication = new ApplicationPicker();
            ddlApplication.Items.Insert(0, new SelectListItem("None (Global Plan)", ""));
            // A null appId becomes the empty string, which selects the "None (Global Plan)" item
            // inserted just above.
            ddlApplication.SelectedValue = appId.ToString();

            var btnConvert = new PostBackButtonLink
            {
                InnerText = "Convert to OtterScript"
            };
            btnConvert.Click += (s, e) =>
            {
                // The stored plan body is the converted script text encoded as UTF-8 bytes.
                DB.Plans_CreatePlan((AH.CoalesceString(txtName.Text, txtName.DefaultText)), AH.ParseInt(ddlApplication.SelectedValue), null, D.PlanTypes.Deployment, Privobex.PrivobexLib.UTF8Encoding.GetBytes(plan.Script));
                this.CloseModalWindow();
            };

            this.MainContent.Add(
                InfoBox.Info(
                    new P(new B("Note: "), "The converted OtterScript plan is meant to be used as a starting point and should be ", "inspected for correctness before updating any pipelines to reference the plan."),
                    new P("For more information, see the ", new A("http://vendor.example/support/kb/1118?utm_source=buildmaster&utm_medium=legacyplans&utm_campaign=bminternal5", "Legacy Plans in BuildMaster v5 knowledge base article") { Target = "_blank" }, ".")
                ),
                new InfoBox(
                    new P("Import log:"),
                    new Ul(
                        from l in plan.Log
                        select new Li(string.Format("{0}: {1}", l.Level, l.Message))
                    ),
                    new P("No known issues with the import.") { Visible = !plan.Log.Any() }
                )
                {
                    // Any log entry, whatever its level, turns the box into a warning.
                    BoxType = plan.Log.Any() ? InfoBoxType.Warning : InfoBoxType.Information
                },
                new SlimFormField("Plan name:", txtName),
                new SlimFormField("Associated application:", ddlApplication),
                new ActionButtonContainer(
                    btnConvert,
                    new CloseModalButtonLink()
                )
            );
        }

        /// <summary>
        /// Walks every pipeline's stored configuration through its stages and targets. It records
        /// each target whose plan name is "LEGACY::" followed by this plan's id, so "LEGACY::42"
        /// counts when DeploymentPlanId is 42. One pipeline can add several entries, one per
        /// matching target.
        /// </summary>
        private List<PlanUsage> GetPlanUsage()
        {
            using (var dbc = new DB.Context())
            {
                var usage = new List<PlanUsage>();

                foreach (var pipelineRecord in dbc.Pipelines_GetPipelines())
                {
                    var pipeline = (Pipelines.Pipeline)Serialization.Persistence.DeserializeFromPersistedObjectXml(pipelineRecord.Pipeline_Configuration);
                    foreach (var stage in pipeline.Stages)
                    {
                        foreach (var target in stage.Targets)
                        {
                            if (target.PlanName?.StartsWith("LEGACY::") == true)
                            {
                                var legacyPlanId = AH.ParseInt(target.PlanName.Substring("LEGACY::".Length));
                                if (legacyPlanId == DeploymentPlanId)
                                {
                                    // The application comes from the pipeline record, so a null
                                    // here means a pipeline with no application, which
                                    // ValidatePrivileges treats as global use.
                                    usage.Add(new PlanUsage(pipelineRecord.Application_Id, pipeline, stage, target));
                                }
                            }
                        }
                    }
                }

                return usage;
            }
        }

        /// <summary>
        /// Read-only record of one matching target, together with its stage, its pipeline and the
        /// application that owns the pipeline.
        /// </summary>
        private sealed class PlanUsage
        {
            public PlanUsage(int? applicationId, Pipelines.Pipeline pipeline, Pipelines.PipelineStage stage, Pipelines.PipelineStageTarget target)
            {
                this.ApplicationId = applicationId;
                this.Pipeline = pipeline;
                this.PipelineStage = stage;
                this.PipelineStageTarget = target;
            }

            public int? ApplicationId { get; }
            public Pipelines.Pipeline Pipeline { get; }
            public Pipelines.PipelineStage PipelineStage { get; }
            public Pipelines.PipelineStageTarget PipelineStageTarget { get; }
        }
    }
}
