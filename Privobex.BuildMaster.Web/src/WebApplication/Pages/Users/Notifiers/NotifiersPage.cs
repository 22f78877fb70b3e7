/*
 * Shows the notifiers that belong to users in two tables: those owned by the signed-in user, and
 * those owned by everyone else, sorted by owner. Ownerless notifiers are left out because they are
 * triggers. CreateTable builds each table and AppendRow fills it row by row. Each table is hidden
 * unless the user may perform the task it was created with.
 */
using System;
using System.Linq;
using System.Web;
using System.Web.UI;
using System.Web.UI.WebControls;
using Privobex.BuildMaster.Web.Controls;
using Privobex.BuildMaster.Web.Controls.Layout;
using Privobex.BuildMaster.Web.Security;
using Privobex.Web;
using Privobex.Web.Controls;
using Privobex.Web.PageFree;
using Privobex.Web.Controls.SimpleHtml;
using Tables = Privobex.BuildMaster.Data.Tables;
using StyledTable = Privobex.BuildMaster.Web.Controls.StyledTable;

namespace Privobex.BuildMaster.Web.WebApplication.Pages.Users.Notifiers
{
    [CanonicalUrl("/users/notifiers")]
    [PageTitle("Notifiers")]
    [Tag("events")]
    [Tag("notifiers")]
    internal sealed class NotifiersPage : BuildMasterPage
    {
        public static string BuildUrl()
        {
            return BuildBaseUrl<NotifiersPage>();
        }

        protected override void CreateChildControls()
        {
            // Filtering out null owners here also keeps the Equals call below from running on a
            // null owner name.
            var notifiers = Data.StoredProcs.Notifiers_GetNotifiers(null).Execute().Where(notifier => notifier.Owner_User_Name != null).ToList();
            // string.Equals is ordinal and case-sensitive, so an owner name that differs from the
            // signed-in name only in case lands in the other table. The query is deferred and
            // reruns every time it is enumerated.
            var myNotifiers = notifiers.Where(n => n.Owner_User_Name.Equals(WebUserContext.UserInfo.Name));
            // Except compares rows with the row type's default equality and also drops duplicates
            // from its result.
            var otherNotifiers = notifiers.Except(myNotifiers).OrderBy(n => n.Owner_User_Name);

            // Three columns: status, name with description, and actions.
            var table = CreateTable("My Notifiers", 3, SecuredTask.Notifiers_Create);
            foreach (var notifier in myNotifiers)
            {
                AppendRow(table, notifier, false);
            }
            if (!myNotifiers.Any())
            {
                table.AddRow().AddCell("You have not subscribed to any notifiers.").ColSpanLastCell(2);
            }

            // Four columns, because rows in this table also carry the owner's name.
            var otherTable = CreateTable("Notifiers Owned By Other Users", 4, SecuredTask.Notifiers_Delete_Others);
            foreach (var notifier in otherNotifiers)
            {
                AppendRow(otherTable, notifier, true);
            }
            if (!otherNotifiers.Any())
            {
                otherTable.AddRow().AddCell("No other users have subscribed to any notifiers.").ColSpanLastCell(2);
            }

            this.MainContent.Add(
                new PageHeading()
                {
                    Title = this.Title,
                    Description = "By monitoring events that are logged to the event log, notifiers can be used to alert teams of virtually any BuildMaster event."
                },
                table,
                otherTable
            );
        }

        private static StyledTable CreateTable(string heading, int colspan, SecuredTask requiredTask)
        {
            // The table is still built and filled when the user lacks the task; it is only hidden.
            var table = new StyledTable() { Visible = WebUserContext.CanPerformTask(requiredTask) };
            table.AddHeaderRow().AddHeaderCell(heading).EditLastCell(c => c.ColumnSpan = colspan);
            return table;
        }

        private static void AppendRow(StyledTable table, Tables.Notifiers notifier, bool renderOwner)
        {
            var row = table.AddRow();
            row.AddCell(new StatusImg() { Status = notifier.Active_Indicator == "Y" ? StatusType.Success : StatusType.NotApplicable });
            // The owner cell is added only for the other-users table, which is why that table's
            // header spans one more column.
            if (renderOwner)
            {
                table.AddCell(notifier.Owner_User_Name);
            }
            table.AddCell(
                new Element("strong", notifier.Notifier_Name),
                new P(notifier.Notifier_Description)
                {
                    Style = "margin: 0;"
                }
            )
            .AddCell(
                new ActionButtonContainer(
                    new SmallEditButton()
                    {
                        Href = EditNotifierPage.BuildUrl(notifier.Notifier_Id, false),
                        ModalWidth = 800,
                        ModalHeight = 600
                    },
                    new SmallDeleteConfirmationButton()
                    {
                        ModalTitle = string.Format("Delete \"{0}\" Notifier", notifier.Notifier_Name),
                        ButtonText = "Delete Notifier",
                        WarningText = string.Format("Are you sure you want to permanently delete the \"{0}\" notifier?", notifier.Notifier_Name),
                        DeleteDelegate = () => Data.StoredProcs.Notifiers_DeleteNotifier(notifier.Notifier_Id).Execute()
                    }
                )
            );
        }
    }
}
