/*
 * Copies one plan action group into an application and environment the user picks, from a modal
 * page. Building the controls renders a link checkbox, an application picker and two empty
 * selects, and starts a client script that fills those selects from the two AJAX methods and
 * writes the user's choices into a hidden field. When Copy is posted, its handler splits that
 * field into four values and passes them to CopyActionGroup. CopyActionGroup checks permission for
 * the target, creates the group, copies its actions unless linking, and can then resequence it.
 * The lazily loaded source group is shared by the scope properties and control creation.
 */
using System;
using System.Linq;
using System.Web.UI;
using System.Web.UI.WebControls;
using Privobex.BuildMaster.Data;
using static Privobex.BuildMaster.Data.Domains;
using Privobex.BuildMaster.Data.Tables;
using Privobex.BuildMaster.Web.Controls;
using Privobex.BuildMaster.Web.Security;
using Privobex.BuildMaster.Web.WebApplication.Controls;
using Privobex.BuildMaster.Web.WebApplication.Resources;
using Privobex.Web;
using Privobex.Web.Controls;
using Privobex.Web.Controls.ButtonLinks;
using Privobex.Web.Controls.SimpleHtml;
using Privobex.Web.Handlers;
using Privobex.Web.HttpArgs;
using Privobex.Web.PageFree;
using InfoBox = Privobex.BuildMaster.Web.Controls.InfoBox;

namespace Privobex.BuildMaster.Web.WebApplication.Pages.Applications.Plans
{
    [ModalPage(Width = 640, Height = 480)]
    [SecuredTaskRequired(SecuredTask.ModifyPlans)]
    [CanonicalUrl("/plans/copy-action-group")]
    [Tag("deployment-plans")]
    internal sealed class CopyActionGroupPage : ApplicationPageBase, IScopedByApplication, IScopedByEnvironment
    {
        /// <summary>
        /// Runs the stored procedure at most once per page instance, on first read of Value.
        /// PlanActionGroupId must already hold the query string value by then. First() throws if no
        /// group comes back.
        /// </summary>
        private Lazy<PlanActionGroups_Extended> getPlanActionGroup;

        public CopyActionGroupPage()
        {
            this.getPlanActionGroup = new Lazy<PlanActionGroups_Extended>(() => StoredProcs.Plans_GetPlanActionGroup(this.PlanActionGroupId).Execute().PlanActionGroups_Extended.First());
        }

        [QueryStringArgument]
        public int PlanActionGroupId { get; set; }
        public override Privobex.Web.ClientResources.ResourceVersion TargetClientResourceVersion
        {
            get
            {
                return Privobex.Web.ClientResources.PrivobexLibCR.Versions.jq171;
            }
        }
        /// <summary>
        /// Both scope properties give the source group's application and environment, not the copy
        /// target's; the target is checked separately in CopyActionGroup.
        /// </summary>
        int? IScopedByApplication.ApplicationId => this.getPlanActionGroup.Value.Application_Id;

        int? IScopedByEnvironment.EnvironmentId => this.getPlanActionGroup.Value.Environment_Id;

        public static string BuildUrl(int planActionGroupId)
        {
            return BuildBaseUrl<CopyActionGroupPage>(
                Arg("PlanActionGroupId", planActionGroupId)
            );
        }

        protected override void CreateChildControls()
        {
            var actionGroup = this.getPlanActionGroup.Value;

            this.Title = "Copy Action Group " + actionGroup.ActionGroup_Name;

            var chkLinkPlans = new CheckBox
            {
                Text = "Link the actions of both groups"
            };
            var ddlApplication = new ApplicationPicker2();
            var hdnValue = new HiddenField { ID = "hdnValue" };
            this.IncludeClientResource(WebResources.inedobm_planpicker);

            var btnSubmit = new PostBackButtonLink { InnerText = "Copy" };
            btnSubmit.Click += (s, e) =>
            {
                // The limit of 4 keeps any further "||" inside the last part. For example,
                // "True||3||7||2" gives linked, application 3, environment 7, sequence 2. Fewer
                // than four parts makes the indexing below throw, and bool.Parse and int.Parse
                // throw on text they cannot read.
                var values = hdnValue.Value.Split(new[] { "||" }, 4, StringSplitOptions.None);

                var isLinked = bool.Parse(values[0]);
                var appId = int.Parse(values[1]);
                var envId = int.Parse(values[2]);
                // The sequence is parsed into a nullable value, and CopyActionGroup resequences
                // only when it has one.
                var seq = Util.Int.ParseN(values[3]);

                this.CopyActionGroup(isLinked, appId, envId, seq);
                // Reached only if the copy did not throw, so a failed copy leaves the window open.
                this.CloseModalWindow(false);
            };

            this.MainContent.Add(
                new InfoBox(InfoBox.InfoBoxTypes.Information,
                    new P("You can also copy action groups within the same application plan by holding CTRL and dragging them.")
                ),
                new SlimFormField("Link:",
                    chkLinkPlans
                ),
                new SlimFormField("Copy to:",
                    new Div("Application:"),
                    new Div(ddlApplication),
                    new Div("Environment:"),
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
                        // Emits one call to the client function, passing a JSON object of element
                        // selectors and the two data URLs. Server controls use their ClientID
                        // because their rendered ids are generated. The two selects use the fixed
                        // ids written in the raw HTML above.
                        w.Write("inedobm_planpicker(");
                        Util.JavaScript.WriteJson(
                            w,
                            new
                            {
                                hiddenFieldElement = "#" + hdnValue.ClientID,
                                appPickerElement = "#" + ddlApplication.ClientID,
                                envElement = "#ddlEnvironment",
                                linkOptionElement = "#" + chkLinkPlans.ClientID,
                                seqElement = "#ddlPlanSeq",

                                envUrl = DynamicHttpHandling.GetJavascriptDataUrl<int, object>(GetEnvironments),
                                seqUrl = DynamicHttpHandling.GetJavascriptDataUrl<int, int, object>(GetActionGroups)
                            }
                        );
                        w.Write(");");
                    }
                )
            );
        }

        private void CopyActionGroup(bool isLinked, int applicationId, int environmentId, int? sequence)
        {
            // The target ids come from the posted hidden field, not from the page's scope, so they
            // are checked here before anything is written.
            if (!WebUserContext.CanPerformTask(SecuredTask.ModifyPlans, applicationId: applicationId, environmentId: environmentId))
            {
                throw new System.Security.SecurityException();
            }

            // Loaded again rather than taken from the lazy value, because the copy also needs the
            // PlanActions_Extended rows from the same result.
            var groups = StoredProcs.Plans_GetPlanActionGroup(this.PlanActionGroupId).Execute();
            var ag = groups.PlanActionGroups_Extended.First();

            // When linked, the new group takes the source's Plan_Id, so it shares that plan and no
            // actions are copied. Otherwise the plan id is null and the actions are copied one by
            // one below.
            var newGroup = StoredProcs.Plans_CreatePlanActionGroup(
                templateId: null,
                environmentId: environmentId,
                applicationId: applicationId,
                relatedPlanId: null,
                rollbackStopsDeployment: null,
                blockBuildName: null,
                isActive: YN.Yes,
                name: ag.ActionGroup_Name,
                description: ag.ActionGroup_Description,
                predicateConfiguration: ag.Predicate_Configuration,
                planActionGroupId_new: null,
                plan_Id: isLinked ? ag.Plan_Id : default(int?)
            );
            // newGroup.ActionGroup_Id and PlanActionGroup_Id are read from this command object
            // only after it has run here.
            newGroup.ExecuteNonQuery();

            if (!isLinked)
            {
                // Each source action is recreated field by field in the new group, with
                // serverRoleId always passed as null.
                foreach (var action in groups.PlanActions_Extended)
                {
                    StoredProcs.Plans_CreateOrUpdateAction(
                        actionGroup_Id: newGroup.ActionGroup_Id,
                        serverRoleId: null,
                        serverId: action.Server_Id,
                        serverVariable_Name: action.Server_Variable_Name,
                        actionDescription: action.Action_Description,
                        resumeNextOnFailure_Indicator: action.ResumeNextOnFailure_Indicator,
                        actionConfiguration: action.Action_Configuration,
                        actionTypeName: action.ActionType_Name,
                        active_Indicator: action.Active_Indicator,
                        retryCount: action.Retry_Count,
                        logFailureAsWarning_Indicator: action.LogFailureAsWarning_Indicator,
                        targetServer_Id: action.Target_Server_Id,
                        targetServerVariable_Name: action.Target_Server_Variable_Name,
                        extensionConfigurationId: action.ExtensionConfiguration_Id
                    ).ExecuteNonQuery();
                }
            }

            if (sequence.HasValue)
            {
                // Skipped when no sequence was chosen.
                StoredProcs.Plans_ResequenceActionGroup(newGroup.PlanActionGroup_Id, sequence).Execute();
            }
        }

        [AjaxMethod]
        [ForceManualTaskValidation]
        private static object GetEnvironments(int applicationId)
        {
            // Keeps only environments where the user may modify plans, so the environment select
            // lists just those. Each item is an id/name pair for the client script.
            return StoredProcs.Environments_GetEnvironments(applicationId)
                .Execute()
                .Where(e => WebUserContext.CanPerformTask(SecuredTask.ModifyPlans, applicationId: applicationId, environmentId: e.Environment_Id))
                .Select(e => new { id = e.Environment_Id, name = e.Environment_Name });
        }

        [AjaxMethod]
        [ForceManualTaskValidation]
        private static object GetActionGroups(int applicationId, int environmentId)
        {
            // The requested application and environment pair is checked before any of its groups
            // are listed.
            if (!WebUserContext.CanPerformTask(SecuredTask.ModifyPlans, applicationId: applicationId, environmentId: environmentId))
            {
                throw new System.Security.SecurityException();
            }

            var groups = StoredProcs.Plans_GetPlanActionGroups(applicationId, environmentId).Execute();

            // Items are sorted by sequence, and each label joins the sequence and the name. For
            // example, sequence 2 with a null name gives "2 - (unnamed group)". The seq value is
            // what later comes back as the fourth part of the hidden field.
            return groups.PlanActionGroups_Extended.OrderBy(g => g.PlanActionGroup_Sequence)
                .Select(g => new { seq = g.PlanActionGroup_Sequence, name = string.Format("{0} - {1}", g.PlanActionGroup_Sequence, Util.CoalesceStr(g.ActionGroup_Name, "(unnamed group)")) });
        }
    }
}
