/*
 * Lists every notifier whose owner user name is null as a system-wide trigger in one table. Each
 * row shows an active-status icon, the trigger's name and description, and edit and delete
 * buttons. Editing opens EditNotifierPage in trigger mode, and deleting runs the delete procedure
 * for that row's id after a confirmation modal. Viewing the page requires the task for deleting
 * other users' notifiers.
 */
using System.Linq;
using System.Web;
using System.Web.UI;
using System.Web.UI.WebControls;
using Privobex.BuildMaster.Data;
using Privobex.BuildMaster.Web.Controls;
using Privobex.BuildMaster.Web.Controls.Layout;
using Privobex.BuildMaster.Web.Security;
using Privobex.BuildMaster.Web.WebApplication.Pages.Users.Notifiers;
using Privobex.Web;
using Privobex.Web.Controls;
using Privobex.Web.Controls.ButtonLinks;
using Privobex.Web.Controls.SimpleHtml;
using Privobex.Web.PageFree;

using StyledTable = Privobex.BuildMaster.Web.Controls.StyledTable;
namespace Privobex.BuildMaster.Web.WebApplication.Pages.Administration.Events
{
    [Tag("events")]
    [Tag("triggers")]
    [CanonicalUrl("/administration/legacy-triggers")]
    [SecuredTaskRequired(SecuredTask.Notifiers_Delete_Others)]
    internal sealed class TriggersOverviewPage : BuildMasterPage
    {
        /// <summary>
        /// Takes no arguments, since the page reads nothing from the query string.
        /// </summary>
        public static string BuildUrl()
        {
            return BuildBaseUrl<TriggersOverviewPage>();
        }

        protected override void CreateChildControls()
        {
            var table = new StyledTable();
            // The header spans the three columns that every data row adds: status icon, name with
            // description, and action buttons.
            table.AddHeaderRow().AddHeaderCell("Trigger").ColSpanLastCell(3);
            // Notifiers with a null owner are treated as triggers, while owned ones appear on
            // NotifiersPage instead.
            foreach (var trigger in StoredProcs.Notifiers_GetNotifiers(null).Execute().Where(n => n.Owner_User_Name == null))
            {
                table.AddRow()
                    .AddCell(
                        new StatusImg { Status = trigger.Active_Indicator == "Y" ? StatusType.Success : StatusType.NotApplicable }
                    )
                    .WidthLastCell(20)
                    .AddCell(
                        new Element("strong", trigger.Notifier_Name),
                        new P(trigger.Notifier_Description) { Style = "margin: 0;" }
                    )
                    .AddCell(
                        new ActionButtonContainer(
                            new SmallEditButton() { Href = EditNotifierPage.BuildUrl(trigger.Notifier_Id, true) },
                            new SmallDeleteConfirmationButton()
                            {
                                ModalTitle = string.Format("Delete \"{0}\" Trigger", trigger.Notifier_Name),
                                ButtonText = "Delete Trigger",
                                WarningText = string.Format("Are you sure you want to permanently delete the \"{0}\" trigger?", trigger.Notifier_Name),
                                DeleteDelegate = () => Data.StoredProcs.Notifiers_DeleteNotifier(trigger.Notifier_Id).Execute()
                            }
                        )
                    )
                    .WidthLastCell(80);
            }
            // When the query returned no ownerless notifiers, only the header row exists, so a
            // single spanning message row fills the empty body.
            if (table.Rows.Count == 1)
            {
                table.AddRow().AddCell("There are no triggers configured.")
                    .ColSpanLastCell(3);
            }

            this.MainContent.Add(
                new PageHeading()
                {
                    Title = this.Title,
                    Description = "By monitoring events that are logged to the event log, Triggers can perform certain operations in response to events."
                },
                table
            );
        }
    }
}
