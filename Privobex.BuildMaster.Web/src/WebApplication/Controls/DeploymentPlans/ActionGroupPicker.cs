/*
 * Renders a picker for choosing a deployment plan action group and keeps the chosen id in a hidden
 * field for postback. CreateChildControls builds that field, a container filled with embedded HTML
 * markup, and a document-ready script call to BmActionGroupPicker. The script receives JSON with
 * permitted applications, their groups and plans linked to no application, plus data URLs for the
 * two static Ajax methods. GetEnvironments lists one application's plans labelled by environment,
 * and GetPlan lists one plan's action groups. Each method checks DeployPlan permission before it
 * returns data.
 */
using System;
using System.IO;
using System.Linq;
using System.Security;
using System.Web.UI;
using System.Web.UI.WebControls;
using Privobex.BuildMaster.Data;
using Privobex.BuildMaster.Web.WebApplication.Resources;
using Privobex.Security;
using Privobex.Web.Controls;
using Privobex.Web.Controls.SimpleHtml;
using Privobex.Web.Handlers;
using static Privobex.PrivobexLib.Util;
using Privobex.BuildMaster.Web.Security;
using static Privobex.BuildMaster.Data.Domains;
using Privobex.BuildMaster.Data.Tables;

namespace Privobex.BuildMaster.Web.WebApplication.Controls.DeploymentPlans
{
    internal sealed class ActionGroupPicker : CompositeControl
    {
        /// <summary>
        /// Holds the selected id as text. Its client selector is passed to the script as idControl,
        /// and SelectedDeploymentPlanActionGroupId reads it back.
        /// </summary>
        private HiddenField ctlActionGroupId;

        public int? SelectedDeploymentPlanActionGroupId => Privobex.AH.ParseInt(this.ctlActionGroupId.Value);

        protected override void OnPreRender(EventArgs e)
        {
            // Registered in pre-render, before the page renders, so the resource is included
            // alongside the inline call written by the delegator.
            this.IncludeClientResourceInPage(WebResources.buildmaster.actiongrouppicker_js);
            base.OnPreRender(e);
        }
        protected override void CreateChildControls()
        {
            this.ctlActionGroupId = new HiddenField { ID = "ctlActionGroupId" };

            LiteralControl snippet;
            // The markup is a manifest resource named after this class's full name plus ".html".
            // If it is absent, the stream is null and the StreamReader constructor throws.
            using (var stream = typeof(ActionGroupPicker).Assembly.GetManifestResourceStream(typeof(ActionGroupPicker).FullName + ".html"))
            using (var reader = new StreamReader(stream))
                snippet = new LiteralControl(reader.ReadToEnd());

            var ctlContainer = new Div(snippet) { ID = "ctlActionGroupPickerContainer" };

            // Only applications where the user may perform DeployPlan are kept. The Where is
            // deferred, so the check runs again each time applicationGroups and
            // ungroupedApplications enumerate it.
            var applications = DB.Applications_GetApplications(null).Where(a => WebUserContext.CanPerformTask(BuildMasterSecuredTask.DeployPlan, applicationId: a.Application_Id));

            var planInfo = DB.Plans_GetDeploymentPlans(Domains.YN.Yes);
            var applicationDeploymentPlans= planInfo.ApplicationDeploymentPlans;
            // Ids of every plan linked to some application. Plans whose id is not in this set
            // become ungroupedPlans.
            var applicationPlanSet = applicationDeploymentPlans.Select(p => p.DeploymentPlan_Id).ToHashSet();

            this.Controls.Add(
                this.ctlActionGroupId,
                ctlContainer,
                new RenderJQueryDocReadyDelegator(w =>
                {
                    // Writes one statement of the form BmActionGroupPicker({...}); with the
                    // settings object serialized as JSON.
                    w.Write("BmActionGroupPicker(");

                    JavaScript.WriteJson(
                        w,
                        new
                        {
                            planUrl = DynamicHttpHandling.GetJavascriptDataUrl(new Func<int, object>(GetPlan)),
                            environmentUrl = DynamicHttpHandling.GetJavascriptDataUrl(new Func<int, object>(GetEnvironments)),
                            idControl = "#" + this.ctlActionGroupId.ClientID,
                            outputControl = "#" + ctlContainer.ClientID,
                            ungroupedPlans = from p in planInfo.DeploymentPlans
                                             where !applicationPlanSet.Contains(p.DeploymentPlan_Id)
                                             orderby p.DeploymentPlan_Name
                                             select new { id = p.DeploymentPlan_Id, name = p.DeploymentPlan_Name },
                            applicationGroups = from a in applications
                                                where a.ApplicationGroup_Id != null
                                                group a by a.ApplicationGroup_Name into g
                                                orderby g.Key
                                                select new
                                                {
                                                    // Groups are keyed by name. If two groups share a
                                                    // name, the id taken is the first application's
                                                    // group id.
                                                    id = g.First().ApplicationGroup_Id,
                                                    name = g.Key,
                                                    applications = from a in g
                                                                   orderby a.Application_Name
                                                                   select new { id = a.Application_Id, name = a.Application_Name }
                                                },
                            ungroupedApplications = from a in applications
                                                    where a.ApplicationGroup_Id == null
                                                    orderby a.Application_Name
                                                    select new { id = a.Application_Id, name = a.Application_Name }
                        }
                    );

                    w.Write(");");
                })
            );
        }

        [AjaxMethod]
        [ForceManualTaskValidation]
        private static object GetPlan(int id)
        {
            // A plan with no application links skips the check. Otherwise the user needs
            // DeployPlan on at least one linked application; for example, links to apps 3 and 7
            // pass if either is allowed.
            var planApplications = DB.Plans_GetDeploymentPlans(Domains.YN.Yes).ApplicationDeploymentPlans.Where(p => p.DeploymentPlan_Id == id).ToList();
            if (planApplications.Count > 0 && !planApplications.Any(p => WebUserContext.CanPerformTask(BuildMasterSecuredTask.DeployPlan, applicationId: p.Application_Id)))
                throw new SecurityException("Access denied.");
            // Results are id/name pairs ordered by DeploymentPlanActionGroup_Sequence, so the
            // client gets the groups in plan order.
            return from g in DB.Plans_GetDeploymentPlan(id).DeploymentPlanActionGroups_Extended
                   orderby g.DeploymentPlanActionGroup_Sequence
                   select new { id = g.DeploymentPlanActionGroup_Id, name = g.ActionGroup_Name };
        }
        [AjaxMethod]
        [ForceManualTaskValidation]
        private static object GetEnvironments(int id)
        {
            // Here id is an application id, unlike GetPlan, where it is a plan id.
            if (!WebUserContext.CanPerformTask(BuildMasterSecuredTask.DeployPlan, applicationId: id))
                throw new SecurityException("Access denied.");
            var environments = DB.Environments_GetEnvironments()
                .Concat(
                    new[]
                    {
                        new Privobex.BuildMaster.Data.Tables.Environments_Extended
                        {
                            // This extra entry lets plans with a null Environment_Id, which
                            // GetValueOrDefault turns into 0, match the join under the name Build.
                            Environment_Id = 0,
                            Environment_Name = "Build",
                            Display_Sequence = 0
                        }
                    }
                );

            var applicationPlans = DB.Plans_GetDeploymentPlans(Domains.YN.Yes).ApplicationDeploymentPlans.Where(p => p.Application_Id == id).ToList();

            // Example: if plan 5 has two rows with workflows A and B, its entry is "A, B".
            var joinedWorkflowNames = applicationPlans
                .GroupBy(p => p.DeploymentPlan_Id)
                .ToDictionary(
                    g => g.Key,
                    g => string.Join(", ", g.Select(p => p.Workflow_Name))
                );

            // Distinct keeps one row per plan id, so each plan yields one option. A plan whose
            // environment id matches no environment is dropped by the inner join. The label is the
            // environment name combined through ConcatNE with the joined workflow names.
            return from p in FieldEqualityComparer.Distinct(applicationPlans, x => x.DeploymentPlan_Id)
                   join e in environments on p.Environment_Id.GetValueOrDefault() equals e.Environment_Id
                   orderby e.Display_Sequence
                   select new { id = p.DeploymentPlan_Id, name = e.Environment_Name + Privobex.BuildMaster.Util.ConcatNE(" (", joinedWorkflowNames[p.DeploymentPlan_Id], ")") };
        }
    }
}
