/*
 * Renders system-wide triggers as a three-column table under a page heading: a status icon, the
 * name with its description, and edit and delete actions. Rows come from the notifier query called
 * with a null argument, narrowed to notifiers with no owner. Each delete action runs the delete
 * stored procedure for that row's notifier id. A final row opens NewTrigger in an 800 by 600
 * modal.
 */
using System.Linq;
using System.Web.UI;
using Privobex.BuildMaster.Data;
using Privobex.BuildMaster.Web;
using Privobex.BuildMaster.Web.Controls;
using Privobex.BuildMaster.Web.Security;
using Privobex.Web.Controls;
using Privobex.Web.Controls.ButtonLinks;
using Privobex.Web.Controls.SimpleHtml;
using static Privobex.BuildMaster.Data.Domains;
using Privobex.Web.Controls.Common;
using Privobex.Web.HttpArgs;
using Privobex.Web;
using Privobex.BuildMaster;
using Privobex.BuildMaster.Web.WebApplication.Pages.Users.Notifiers;

namespace Privobex.BuildMaster.Web.WebApplication.Administration.Events
{
    /// <summary>
    /// Lists system-wide triggers, which are notifiers with no owning user, with edit and delete
    /// actions.
    /// </summary>
    [Tag("events")]
    [Tag("triggers")]
    internal sealed class Triggers : LegacyPageBase
    {
        /// <summary>
        /// The title set here is reused later as the PageHeading title above the table.
        /// </summary>
        public Triggers()
        {
            this.MasterPageFile = "~/Resources/MasterPages/Blank.master";
            this.Title = "Triggers";
        }

        /// <summary>
        /// This is the same task that NewTrigger requires, so the list page and the create pop-up
        /// share one permission.
        /// </summary>
        protected override SecuredTask[] TasksPerformed
        {
            get { return new[] { SecuredTask.NotifiersAndTriggers_Manage }; }
        }

        protected override void CreateChildControls()
        {
            base.CreateChildControls();

            var table = new BuildMasterStyledTable();
            // The header spans three columns (status, text and actions), so the placeholder and
            // button rows added later also span 3 to line up.
            table.AddHeaderRow().AddHeaderCell("Trigger").ColSpanLastCell(3);

            // Notifiers owned by a user are personal and are left out; only those with a null
            // owner are listed.
            foreach (var trigger in StoredProcs.Notifiers_GetNotifiers(null).Execute().Where(n => n.Owner_User_Name == null))
            {
                // The status shows success only when Active_Indicator is exactly "Y"; any other
                // value, including null, shows not-applicable. The icon cell is 20 wide and the
                // actions cell is 80. Each delete delegate captures its own loop variable, so
                // every button deletes its own row's Notifier_Id.
                table.AddRow()
                    .AddCell(new StatusImg { Status = (trigger.Active_Indicator == "Y" ? StatusType.Success : StatusType.NotApplicable) }).WidthLastCell(20)
                    .AddCell(
                        new Privobex.Web.Controls.SimpleHtml.Element("strong", trigger.Notifier_Name),
                        new P(trigger.Notifier_Description) { Style = "margin: 0;" }
                    )
                    .AddCell(
                        new ActionButtonContainer(
                            new SmallEditButton { Href = EditNotifierPage.BuildUrl(trigger.Notifier_Id, true) },
                            new SmallDeleteConfirmationButton
                            {
                                ModalTitle = string.Format("Delete \"{0}\" Trigger", trigger.Notifier_Name),
                                ButtonText = "Delete Trigger",
                                WarningText = string.Format("Are you sure you want to permanently delete the \"{0}\" trigger?", trigger.Notifier_Name),
                                DeleteDelegate = () => { StoredProcs.Notifiers_DeleteNotifier(trigger.Notifier_Id).Execute(); }
                            }
                        )
                    ).WidthLastCell(80);
            }

            // Only the header row means no triggers matched, so a placeholder spanning all three
            // columns is added.
            if (table.Rows.Count == 1)
            {
                // With no unowned notifiers, Rows.Count is 1 at this point. The table then ends up
                // with three rows: the header, this placeholder and the create-button row.
                table.AddRow().AddCell("There are no triggers configured.").ColSpanLastCell(3);
            }

            // The create button is always added as the last row, whether or not triggers exist.
            table.AddRow().AddCell(
                new ActionButtonContainer(
                    new OpenModalButtonLink
                    {
                        InnerText = "Create New Trigger",
                        Href = WUtil.RoutedUrl<NewTrigger>(),
                        ModalHeight = 600,
                        ModalWidth = 800
                    }
                )
            ).ColSpanLastCell(3);

            // The heading comes before the table, and its description text is fixed here.
            MainContent.Add(
                new PageHeading
                {
                    Title = this.Title,
                    Description = "By monitoring events that are logged to the event log, Triggers can perform certain operations in response to events."
                },
                table
            );
        }
    }
}
