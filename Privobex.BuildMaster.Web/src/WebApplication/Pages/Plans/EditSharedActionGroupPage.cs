/*
 * Builds a modal page for editing an action group that several deployment plans share, loading the
 * group and its usage through the page's PlanId argument. When exactly one usage exists, it sends
 * the user to the single-plan editor instead. Otherwise it builds a form filled from the group's
 * stored values, then checks the manage-plans privilege for each plan that uses the group. Any
 * failed check hides the form and shows an error box. Saving writes all edited fields back in one
 * update call and closes the modal window.
 */
using System;
using System.Linq;
using System.Web.UI;
using System.Web.UI.WebControls;
using Privobex.BuildMaster.Data;
using static Privobex.BuildMaster.Data.DB.Outputs;
using Privobex.BuildMaster.Data.Tables;
using Privobex.BuildMaster.Extensibility.Predicates;
using Privobex.BuildMaster.Web.Controls;
using Privobex.BuildMaster.Web.Security;
using Privobex.BuildMaster.Web.WebApplication.Controls;
using Privobex.Documentation;
using Privobex.Web;
using Privobex.Web.Controls;
using Privobex.Web.Controls.ButtonLinks;
using Privobex.Web.Controls.Layout;
using Privobex.Web.Controls.SimpleHtml;
using Privobex.Web.HttpArgs;
using Privobex.Web.PageFree;
using ActionButtonContainer = Privobex.Web.Controls.Layout.ActionButtonContainer;
using InfoBox = Privobex.BuildMaster.Web.Controls.InfoBox;
using ValidatingTextBox = Privobex.BuildMaster.Web.Controls.ValidatingTextBox;

namespace Privobex.BuildMaster.Web.WebApplication.Pages.Plans
{
    [CanonicalUrl("/plans/edit-shared-action-group")]
    [ModalPage, PageTitle("Edit Shared Action Group")]
    [Privobex.Documentation.Tag(Tags.DeploymentPlans, Tags.Actions)]
    internal sealed class EditSharedActionGroupPage : BuildMasterPage
    {
        [QueryStringArgument]
        public int PlanId { get; set; }

        /// <summary>
        /// PlanId is placed in the query string, and the QueryStringArgument attribute reads it
        /// back into the property on the next request.
        /// </summary>
        public static string BuildUrl(int planId) => BuildBaseUrl<EditSharedActionGroupPage>(Arg(nameof(PlanId), planId));

        protected override void CreateChildControls()
        {
            var data = DB.Plans_GetActionGroup(this.PlanId);

            var usage = data.ActionGroupUsage_Slim.ToList();
            // Single throws if the result holds no action group or more than one.
            var actionGroup = data.ActionGroups.Single();

            // With exactly one usage, the request is redirected and the return stops the rest of
            // the controls from being built. With zero usages, the code falls through, the
            // permission loop checks nothing, and the form stays visible.
            if (usage.Count == 1)
            {
                // redirect to the single plan if that's all that uses this 
                this.Response.Redirect(EditActionGroupPage.BuildUrl(usage[0].DeploymentPlanActionGroup_Id));
                return;
            }

            // Starts hidden, and only the permission loop below turns it on. The save handler also
            // reads its visibility.
            var ibWarn = new InfoBox(
                InfoBoxType.Error,
                new P("You must have the Plans_ManagePlans privilege for all deployment plans in which this plan is shared to edit its information.")
            )
            {
                Visible = false
            };

            var ddlServer = new ActionServerPicker
            {
                ID = "bm-action-group-server",
                ShowNotSpecified = true,
                ServerId = actionGroup.Server_Id,
                ServerVariableName = actionGroup.Server_Variable_Name
            };

            var txtActionGroupName = new ValidatingTextBox
            {
                MaxLength = 50,
                Width = 300,
                DefaultText = "none",
                Text = actionGroup.ActionGroup_Name
            };

            var txtActionGroupDescription = new ValidatingTextBox
            {
                Width = Unit.Percentage(95),
                Rows = 7,
                TextMode = TextBoxMode.MultiLine,
                DefaultText = "none",
                Text = actionGroup.ActionGroup_Description
            };

            var ctlPredicateTree = new PredicateEditor { ID = "ctlPredicateTree" };
            // A null configuration leaves the editor without a root predicate. The as cast yields
            // null if the stored XML deserializes to something other than a PredicateBase.
            if (actionGroup.Predicate_Configuration != null)
                ctlPredicateTree.RootPredicate = Privobex.Serialization.Persistence.DeserializeFromPersistedObjectXml(actionGroup.Predicate_Configuration) as PredicateBase;


            var btnSave = new PostBackButtonLink { InnerText = "Save" };
            btnSave.Click += (s, e) =>
            {
                // Checking ibWarn.Visible blocks the update even if a postback arrives while the
                // form is hidden for missing privileges.
                if (!this.IsValid || ibWarn.Visible)
                    return;

                // Empty name or description text is stored as null through NullIf. A null root
                // predicate clears the stored predicate instead of keeping the old one.
                DB.Plans_UpdateActionGroup(
                    this.PlanId,
                    actionGroup_Name: txtActionGroupName.Text.NullIf(string.Empty),
                    actionGroup_Description: txtActionGroupDescription.Text.NullIf(string.Empty),
                    predicate_Configuration: ctlPredicateTree.RootPredicate != null ? Privobex.Serialization.Persistence.SerializeToPersistedObjectXml(ctlPredicateTree.RootPredicate) : null,
                    server_Id: ddlServer.ServerId,
                    server_Variable_Name: ddlServer.ServerVariableName
                );

                this.CloseModalWindow();
            };

            var form = new Div(
                new InfoBox(
                    InfoBoxType.Information,
                    new P("Values edited here will propagate to all shared action groups which inherit values.")
                ),
                new Privobex.Web.Controls.SlimFormField("Default server:", ddlServer)
                {
                    HelpText = "Select the default server that any actions in this group set to run on the BuildMaster server will be proxied to instead."
                },
                new Privobex.Web.Controls.SlimFormField("Name:", txtActionGroupName),
                new Privobex.Web.Controls.SlimFormField("Description:", txtActionGroupDescription),
                new Privobex.Web.Controls.SlimFormField("Predicates:", ctlPredicateTree)
                {
                    HelpText = "Predicates determine the circumstances in which an action group will execute, such as \"a variable must be set to a specific value.\" By default, all actions in an action group will execute if the group is marked active and its associated deployable is included in the release."
                },
                new ActionButtonContainer(btnSave, new CloseModalButtonLink())
            )
            {
                IsIdRequired = false
            };

            // the group changes in every plan that shares it, so each of those plans must be one the user may manage
            foreach (var u in usage)
            {
                // A plan with no application deployment plan row gives null here, so the privilege
                // check gets null application and environment ids.
                var use = DB.Plans_GetDeploymentPlan(u.DeploymentPlan_Id).ApplicationDeploymentPlans.FirstOrDefault();
                if (!WebUserContext.CanPerformTask(SecuredTask.Plans_ManagePlans, null, use?.Application_Id, use?.Environment_Id))
                {
                    // The loop has no break and nothing sets these back, so one failing plan keeps
                    // the form hidden even if later plans pass.
                    ibWarn.Visible = true;
                    form.Visible = false;
                }
            }
            // Both controls are always added, and their Visible flags decide which one renders.
            this.MainContent.Add(ibWarn, form);
        }
    }
}
