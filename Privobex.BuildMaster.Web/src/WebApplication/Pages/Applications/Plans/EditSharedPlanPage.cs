/*
 * Shows a modal form for editing a shared action group's default server, name, description and
 * predicate tree. It loads these values with one stored procedure and saves them with another.
 * When the group has exactly one usage, the page redirects to the ordinary action group editor
 * instead. Otherwise it builds the form and queues a deferred privilege check for every usage. Any
 * denial hides the form and shows an error box, and the save handler refuses to write while that
 * box is visible.
 */
using System;
using System.Linq;
using Privobex.BuildMaster.Data;
using Privobex.BuildMaster.Web.Controls;
using Privobex.BuildMaster.Web.Controls.Plans;
using Privobex.BuildMaster.Web.Security;
using Privobex.Web;
using Privobex.Web.ClientResources;
using Privobex.Web.Controls;
using Privobex.Web.Controls.ButtonLinks;
using Privobex.Web.Controls.SimpleHtml;
using Privobex.Web.HttpArgs;
using Privobex.Web.PageFree;
using Privobex.Web.PageState;
using Tables = Privobex.BuildMaster.Data.Tables;
using InfoBox = Privobex.BuildMaster.Web.Controls.InfoBox;
using ValidatingTextBox = Privobex.BuildMaster.Web.Controls.ValidatingTextBox;

namespace Privobex.BuildMaster.Web.WebApplication.Pages.Applications.Plans
{
    [ModalPage]
    [Tag("deployment-plans")]
    [PageTitle("Edit Shared Action Group")]
    [CanonicalUrl("/plans/edit-shared-action-group")]
    [Tag("actions")]
    internal sealed class EditSharedPlanPage : CanonicalPageBase
    {
        public override ResourceVersion TargetClientResourceVersion => PrivobexLibCR.Versions.jq171;

        [QueryStringArgument]
        public int PlanId { get; set; }

        /// <summary>
        /// Puts planId into the query string as the PlanId argument, which the page reads back on
        /// the request.
        /// </summary>
        public static string BuildUrl(int planId) => CommonBuildMasterPageBase.BuildBaseUrl<EditSharedPlanPage>(CommonBuildMasterPageBase.Arg(nameof(PlanId), planId));

        protected override void CreateChildControls()
        {
            // Loads the action group together with its usages, and Single on the next lines throws
            // if the result holds zero or several Plans rows.
            var plan = StoredProcs.Plans_GetActionGroup(this.PlanId).Execute();
            var usages = plan.PlanUsage_Slim.ToList();
            var search = plan.Plans.Single();

            // With zero usages the page does not redirect, and the loop below queues no checks, so
            // the form stays visible.
            if (usages.Count == 1)
            {
                // if there's only a single usage of that shared plan, that's not really shared, so we can just go straight to the edit mode instead of canonical plans page
                Response.Redirect(CreateOrUpdateActionGroupPage.BuildUrl(usages[0].PlanActionGroup_Id));
                // The return keeps the method from building controls if execution continues past
                // the redirect.
                return;
            }

            var ctlNoPrivileges = new InfoBox
            {
                BoxType = InfoBox.InfoBoxTypes.Error,
                Content = { new P("You must have the Plans_ManagePlans privilege for all deployment plans in which this plan is shared to edit its information.") },
                Visible = false
            };

            // The picker starts from the stored server id and server variable name, and
            // ShowNotSpecified allows choosing no server.
            var ddlServer = new ActionServerPicker
            {
                ID = "bm-action-group-server",
                ShowNotSpecified = true,
                ServerId = search.Server_Id,
                ServerVariableName = search.Server_Variable_Name
            };
            var txtActionGroupName = new ValidatingTextBox
            {
                MaxLength = 50,
                Width = 300,
                DefaultText = "none",
                Text = search.ActionGroup_Name
            };
            var txtActionGroupDescription = new ValidatingTextBox
            {
                Width = System.Web.UI.WebControls.Unit.Percentage(95),
                Rows = 7,
                TextMode = System.Web.UI.WebControls.TextBoxMode.MultiLine,
                DefaultText = "none",
                Text = search.ActionGroup_Description
            };
            var ctlPredicateTree = new Controls.PredicateEditor
            {
                ID = "ctlPredicateTree"
            };

            // Predicates are stored as persisted object XML, so a null column leaves the editor
            // empty, and saving an empty editor writes null back.
            if (search.Predicate_Configuration != null)
            {
                ctlPredicateTree.RootPredicate = (Extensibility.Predicates.PredicateBase)Util.Persistence.DeserializeFromPersistedObjectXml(search.Predicate_Configuration);
            }

            var btnSave = new PostBackButtonLink
            {
                InnerText = "Save"
            };

            btnSave.Click += (s, e) =>
            {
                // Besides validation, this guard stops the write whenever any usage was denied, so
                // a hidden form cannot still post changes.
                if (!this.IsValid || ctlNoPrivileges.Visible) return;

                // NullIf turns an empty name or description into null, so clearing the name box
                // stores null rather than an empty string.
                StoredProcs.Plans_UpdateActionGroup(
                    this.PlanId,
                    Util.NullIf(txtActionGroupName.Text, string.Empty),
                    Util.NullIf(txtActionGroupDescription.Text, string.Empty),
                    ctlPredicateTree.RootPredicate != null ? Util.Persistence.SerializeToPersistedObjectXml(ctlPredicateTree.RootPredicate) : null,
                    ddlServer.ServerId,
                    ddlServer.ServerVariableName
                )
                .Execute();

                // The modal closes only after the update has executed.
                this.CloseModalWindow();
            };

            var ctlContainer = new Div(
                new InfoBox
                {
                    BoxType = InfoBox.InfoBoxTypes.Notice,
                    Content = { new P("Values edited here will propagate to all shared action groups which inherit values.") }
                },
                new SlimFormField("Default server:", ddlServer)
                {
                    HelpText = "Select the default server that any actions in this group set to run on the BuildMaster server will be proxied to instead."
                },
                new SlimFormField("Name:", txtActionGroupName),
                new SlimFormField("Description:", txtActionGroupDescription),
                new SlimFormField("Predicates:", ctlPredicateTree)
                {
                    HelpText = "Predicates determine the circumstances in which an action group will execute, such as \"a variable must be set to a specific value.\" By default, all actions in an action group will execute if the group is marked active and its associated deployable is included in the release."
                },
                new ActionButtonContainer(btnSave, new CloseModalButtonLink())) { IsIdRequired = false };

            // All privilege checks share this callback. The first false result swaps the visible
            // content, and a true result never restores it. For example, if three usages return
            // true, false and true, the form stays hidden.
            Action<bool> eachDone =
                p =>
                {
                    //if we get a false and not already showing no privileges message, show it and hide relevant content
                    if (!p && !ctlNoPrivileges.Visible)
                    {
                        ctlNoPrivileges.Visible = true;
                        ctlContainer.Visible = false;
                    }
                };

            //get permission on each plan in which this shared plan exists to find out if
            //  the user can manage it across the board
            foreach (var u in usages)
            {
                // Each usage is checked against its own application and environment, so the user
                // needs the privilege in every one of them.
                WebUserContext.DeferredCanPerformTask(eachDone, SecuredTask.Plans_ManagePlans, applicationId: u.Application_Id, environmentId: u.Environment_Id);
            }

            // Both controls are always added, and their Visible flags decide which one is
            // rendered.
            this.MainContent.Add(ctlNoPrivileges, ctlContainer);
        }
    }
}
