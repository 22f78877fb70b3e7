/*
 * Renders a hidden field plus a document-ready script that turns it into a client-side deployment
 * plan picker, loaded with a script that depends on select2. When child controls are built, every
 * deployment plan is loaded once and sorted into up to three labelled groups: named global plans,
 * and this application's plans split into those tied to an environment and those with none (build
 * plans). The groups and ShowBuildSteps are written as JSON arguments to the client plugin. The
 * chosen plan id travels through the hidden field's value, which SelectedDeploymentPlanId reads
 * and writes.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Web.UI;
using System.Web.UI.WebControls;
using Privobex.BuildMaster.Data;
using Privobex.BuildMaster.Web.Controls;
using Privobex.Web.ClientResources;
using Privobex.Web.Controls;

namespace Privobex.BuildMaster.Web.WebApplication.Controls.Workflows
{
    internal sealed class WorkflowStepDeploymentPlanPicker : CompositeControl
    {
        /// <summary>
        /// Holds the selected plan id as text and is the element the client plugin is attached to.
        /// </summary>
        private HiddenField hdnValues;

        public int? ApplicationId { get; set; }
        public bool ShowBuildSteps { get; set; }

        public int? SelectedDeploymentPlanId
        {
            get
            {
                this.EnsureChildControls();
                // A stored value of 0 reads back as null, so 0 means no selection.
                return Util.Int.ParseN(this.hdnValues.Value).NullIf(0);
            }
            set
            {
                this.EnsureChildControls();
                // Assigning null stores an empty string, because a null int? formats as empty.
                this.hdnValues.Value = value.ToString();
            }
        }

        protected override void CreateChildControls()
        {
            this.hdnValues = new HiddenField() { ID = "hdnValues" };

            var plans = StoredProcs.Plans_GetDeploymentPlans(Data.Domains.YN.Yes).Execute();

            // Only plans with a non-empty name count as global; their ids are then excluded from
            // both application lists.
            var globalPlans = plans.DeploymentPlans
                .Where(d =>!String.IsNullOrEmpty(d.DeploymentPlan_Name))
                .Select(p => new PlanData { id = p.DeploymentPlan_Id, text = p.DeploymentPlan_Name })
                .ToList();

            var globalPlanIds = globalPlans.Select(p => p.id).ToHashSet();

            // Built across all applications, with a null environment name labelled "Build"; every
            // row used below also passes this filter, so each lookup key has at least one name.
            var envIdsToNames = plans.ApplicationDeploymentPlans
                .Where(a => !globalPlanIds.Contains(a.DeploymentPlan_Id)) // ignore global plans in application listings
                .ToLookup(a => (int?)a.Environment_Id, a => a.Environment_Name ?? "Build");

            // GroupBy keeps the order in which keys first appear, so groups follow the workflow
            // name and step sequence sort.
            var appPlanEnvs = plans.ApplicationDeploymentPlans
                .Where(a => this.ApplicationId == a.Application_Id && !globalPlanIds.Contains(a.DeploymentPlan_Id)) // ignore pinnings of global plans
                .OrderBy(a => a.Workflow_Name).ThenBy(a => a.Workflow_Step_Sequence)
                .GroupBy(a => new { a.Environment_Id, a.DeploymentPlan_Id });

            // Example: plan 7 in environment "Production", used by workflows "B", "A", "A", gives
            // the text "Production: (A, B)".
            var environmentPlans = appPlanEnvs.Where(g => g.Key.Environment_Id != null)
                .Select(g => new PlanData() { id = g.Key.DeploymentPlan_Id, text = string.Format("{0}: {1}", envIdsToNames[g.Key.Environment_Id].First(), "(" + String.Join(", ", g.Select(a => a.Workflow_Name).Distinct().OrderBy(s => s)) + ")") })
                .ToList();

            // Rows with no environment form the build plans, labelled from the null key, for
            // example "Build: (Main)".
            var buildPlans = appPlanEnvs.Where(g => g.Key.Environment_Id== null)
                .Select(g => new PlanData() { id = g.Key.DeploymentPlan_Id, text = string.Format("{0}: {1}", envIdsToNames[g.Key.Environment_Id].First(), "(" + String.Join(", ", g.Select(a => a.Workflow_Name).Distinct().OrderBy(s => s)) + ")") })
                .ToList();

            var data = new List<PlanGroup>();

            // Empty groups are left out, so the client receives only groups that have plans.
            if (globalPlans.Any())
                data.Add(new PlanGroup("Global Plans", globalPlans));
            if (environmentPlans.Any())
                data.Add(new PlanGroup("Application-Specific Deployment Plans", environmentPlans));
            if (buildPlans.Any())
                data.Add(new PlanGroup("Application-Specific Build Plans", buildPlans));

            this.Controls.Add(
                this.hdnValues,
                new RenderJQueryDocReadyDelegator(w =>
                {
                    // Emits a call to the picker plugin on the hidden field, addressed by its
                    // client id, with the JSON object as its argument.
                    w.Write("$('#{0}').inedobm_workflowstepdeploymentplanpicker(", this.hdnValues.ClientID);
                    Util.JavaScript.WriteJson(w, new
                    {
                        planGroups = data,
                        showBuildSteps = this.ShowBuildSteps
                    });
                    w.Write(");");
                })
            );
        }

        protected override void OnPreRender(EventArgs e)
        {
            base.OnPreRender(e);

            this.IncludeClientResourceInPage(
                new JavascriptResource
                {
                    ResourcePath = "~/resources/mapped/Controls/Workflows/WorkflowStepDeploymentPlanPicker.js",
                    CompatibleVersions = { PrivobexLibCR.Versions.jq171 },
                    Dependencies = { PrivobexLibCR.select2.select2_js }
                }
            );
        }

        /// <summary>
        /// One labelled option group in the planGroups payload; its plans are exposed as children.
        /// </summary>
        private sealed class PlanGroup
        {
            public PlanGroup(string text, List<PlanData> planData)
            {
                this.text = text;
                this.children = planData;
            }

            public string text { get; private set; }
            public List<PlanData> children { get; private set; }
        }
        public sealed class PlanData
        {
            public int id { get; set; }
            public string text { get; set; }
        }
    }
}
