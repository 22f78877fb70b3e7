/*
 * Builds a modal form for copying or linking one plan action group into another deployment plan,
 * optionally at a chosen position. The two select boxes are plain HTML, filled by the
 * inedobm_planpicker script through the two Ajax methods at the bottom of the class. The script's
 * result reaches the server only through the hidden field. On postback the Copy handler parses
 * that field, calls CopyActionGroup and closes the modal.
 */
using System;
using System.Linq;
using System.Security;
using System.Web.UI;
using System.Web.UI.WebControls;
using Privobex.BuildMaster.Data;
using static Privobex.BuildMaster.Data.Domains;
using Privobex.BuildMaster.Data.Tables;
using Privobex.BuildMaster.Web.Security;
using Privobex.BuildMaster.Web.WebApplication.Controls;
using Privobex.BuildMaster.Web.WebApplication.Resources;
using Privobex.Documentation;
using static Privobex.PrivobexLib.Util;
using Privobex.Web.Controls;
using Privobex.Web.Controls.ButtonLinks;
using Privobex.Web.Controls.Layout;
using Privobex.Web.Controls.SimpleHtml;
using Privobex.Web.Handlers;
using Privobex.Web.HttpArgs;
using Privobex.Web.PageFree;

namespace Privobex.BuildMaster.Web.WebApplication.Pages.Plans
{
    [CanonicalUrl("/plans/copy-action-group")]
    [Tag("deployment-plans")]
    [ModalPage(Width = 640, Height = 480)]
    internal sealed class CopyActionGroupPage : PlanActionGroupPageBase
    {
        [YNQueryStringArgument(IsOptional = true)]
        public bool? Link { get; set; }

        /// <summary>
        /// The argument name matches the PlanActionGroupId property that CreateChildControls and
        /// CopyActionGroup read.
        /// </summary>
        public static string BuildUrl(int planActionGroupId)
        {
            return BuildBaseUrl<CopyActionGroupPage>(Arg("PlanActionGroupId", planActionGroupId));
        }

        protected override void CreateChildControls()
        {
            DeploymentPlanActionGroups_Extended actionGroup = this.PlanActionGroup;
            
            // With no matching group, only the error box is added, so no form or submit handler
            // exists on this request.
            if (actionGroup == null)
            {
                this.MainContent.Add(new InfoBox(InfoBoxType.Error, new P("Plan Action Group (ID=" + PlanActionGroupId + ") does not exist.")));
                return;
            }

            this.Title = "Copy Action Group " + actionGroup.ActionGroup_Name;

            var chkLinkPlans = new CheckBox { Text = "Link the actions of both groups" };
            var ddlApplication = new ApplicationPicker();
            // The fixed ID keeps the posted value tied to this control when the page rebuilds its
            // controls on postback.
            var hdnValue = new HiddenField { ID = "hdnValue" };

            // The client resource is included here because the doc-ready script below calls
            // inedobm_planpicker from it.
            this.IncludeClientResource(WebResources.inedobm_planpicker);

            var btnSubmit = new PostBackButtonLink { InnerText = "Copy" };
            btnSubmit.Click += (s, e) =>
            {
                // The handler expects "link||planId||sequence", for example "True||12||3", which
                // gives a linked copy into plan 12 at sequence 3. The count of 3 keeps any further
                // "||" inside the third part.
                string[] value = hdnValue.Value.Split(new[] { "||" }, 3, StringSplitOptions.None);
                bool isLinked = bool.Parse(value[0]);
                int planId = int.Parse(value[1]);
                int? sequence = AH.ParseInt(value[2]);

                this.CopyActionGroup(isLinked, planId, sequence);

                // The modal closes only after the copy, link and resequence calls have returned
                // without throwing.
                this.CloseModalWindow(false);
            };

            // The select elements in this markup are not server controls, so their choices are
            // posted only by way of hdnValue.
            this.MainContent.Add(
                new InfoBox(
                    InfoBoxType.Information,
                    new P("You can also copy action groups within the same application plan by holding CTRL and dragging them.")
                ),
                new SlimFormField("Link:", chkLinkPlans),
                new SlimFormField("Copy to:",
                    new Div("Application:"),
                    new Div(ddlApplication), 
                    new Div("Deployment Plan:"),
                    new Div { InnerHtml = "<select id=\"ddlEnvironment\"></select>" },
                    new Div("Insert at sequence:"),
                    new Div { InnerHtml = "<select id=\"ddlPlanSeq\"></select>" }
                ),
                new ActionButtonContainer(
                    btnSubmit,
                    new CloseModalButtonLink()
                ),
                hdnValue,
                new RenderJQueryDocReadyDelegator(
                    w =>
                    {
                        w.Write("inedobm_planpicker(");

                        w.WriteJson(new
                        {
                            valueId = "#" + hdnValue.ClientID,
                            applicationId = "#" + ddlApplication.ClientID,
                            environmentId = "#ddlEnvironment",
                            linkId = "#" + chkLinkPlans.ClientID,
                            sequenceId = "#ddlPlanSeq",
                            planDataUrl = DynamicHttpHandling.GetJavascriptDataUrl((Func<int, object>)GetApplicationDeploymentPlans),
                            seqDataUrl = DynamicHttpHandling.GetJavascriptDataUrl((Func<int, int, object>)GetActionGroups),
                        });

                        w.Write(");");
                    }
                )
            );
        }
      

        private void CopyActionGroup(bool isLinked, int targetDeploymentPlanId, int? sequence)
        {
            int sequenceId;
            
            // Both branches return an int, which is then handed to the resequencing call.
            if (isLinked)
            {
                sequenceId = Util.Plans.LinkActionGroup(this.PlanActionGroupId, targetDeploymentPlanId);
            }
            else
            {
                sequenceId = Util.Plans.CopyActionGroup(this.PlanActionGroupId, targetDeploymentPlanId);
            }

            // With no sequence chosen, the group keeps whatever position the copy or link call
            // gave it.
            if (sequence != null)
            {
                DB.Plans_ResequenceActionGroup((int?)sequenceId, sequence);
            }
        }

        [AjaxMethod]
        [Privobex.Security.ForceManualTaskValidation]
        private static object GetApplicationDeploymentPlans(int applicationId)
        {
            // Each Ajax request is checked against the requested application, because these
            // endpoints can be called without this page.
            if (!WebUserContext.CanPerformTask(Privobex.Security.BuildMasterSecuredTask.PerformManualDeployment, null, applicationId))
            {
                throw new SecurityException();
            }

            var allData = DB.Plans_GetDeploymentPlans(YN.Yes);

            var plans = allData.ApplicationDeploymentPlans.Where(a => applicationId == a.Application_Id).ToList();
            // Plans with a non-empty name are collected here so that their IDs can be excluded
            // from both the lookup and the list.
            var filteredPlans = allData.DeploymentPlans.Where(d => !string.IsNullOrEmpty(d.DeploymentPlan_Name)).ToList();
            var globalPlanIds = filteredPlans.Select(p => p.DeploymentPlan_Id).ToHashSet();

            // The lookup is built from the same non-excluded rows that planList draws from, so
            // every group key finds an entry and First() has a value. A null environment name is
            // shown as "Build".
            var envIdsToNames = allData.ApplicationDeploymentPlans
                .Where(a => !globalPlanIds.Contains(a.DeploymentPlan_Id))
                .ToLookup(a => a.Environment_Id, a => a.Environment_Name ?? "Build");

            // The ordering comes before grouping because GroupBy keeps the order in which each key
            // first appears. Each environment and plan pair becomes one entry, for example "Test:
            // " followed by its distinct workflow names sorted alphabetically and joined with ",
            // ".
            var planList = from p in plans
                           where !globalPlanIds.Contains(p.DeploymentPlan_Id)
                           orderby p.Workflow_Name, p.Workflow_Step_Sequence
                           group p by new { p.Environment_Id, p.DeploymentPlan_Id } into g
                           select new
                           {
                               Id = g.Key.DeploymentPlan_Id,
                               Name = string.Format("{0}: {1}", 
                                        envIdsToNames[g.Key.Environment_Id].First(),
                                        Util.ConcatNE("(", string.Join(", ", g.Select(a => a.Workflow_Name).Distinct().OrderBy(s => s)), ")")
                                      )
                           };

            return planList.ToList();
        }

        [AjaxMethod]
        [Privobex.Security.ForceManualTaskValidation]
        private static object GetActionGroups(int applicationId, int deploymentPlanId)
        {
            // The plan is loaded before the checks, but nothing from it is returned unless both
            // checks pass.
            var plan = DB.Plans_GetDeploymentPlan(deploymentPlanId);

            if (!WebUserContext.CanPerformTask(Privobex.Security.BuildMasterSecuredTask.PerformManualDeployment, null, applicationId))
            {
                throw new SecurityException();
            }

            // This check stops a caller from reading the groups of a plan outside the application
            // whose permission was just verified.
            bool planBelongsToApplication = DB.Plans_GetDeploymentPlans(YN.Yes).ApplicationDeploymentPlans
                .Any(a => a.DeploymentPlan_Id == deploymentPlanId && a.Application_Id == applicationId);

            if (!planBelongsToApplication)
            {
                throw new SecurityException();
            }

            // Id is set to the group's sequence number, not its ID, so the selected value is an
            // insert position. Groups without a name are shown as "(unnamed group)".
            var groups = plan.DeploymentPlanActionGroups_Extended.OrderBy(g => g.DeploymentPlanActionGroup_Sequence).Select(
                             g => new
                             {
                                 Id = g.DeploymentPlanActionGroup_Sequence,
                                 Name = string.Format("{0} - {1}", g.DeploymentPlanActionGroup_Sequence, Util.CoalesceStr(g.ActionGroup_Name, "(unnamed group)"))
                             });
            return groups;
        }
    }
}
