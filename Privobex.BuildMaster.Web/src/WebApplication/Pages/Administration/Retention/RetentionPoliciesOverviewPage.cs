/*
 * Shows every stored retention policy in a five-column table, one row per policy. Each name is a
 * modal link to CreateOrEditRetentionPolicyPage for that policy's id. Each row also has a run
 * button leading to RunRetentionNowPage and a delete button that calls DeleteRetentionPolicy
 * through an action handler. Below the table, one button opens the edit page in create mode and
 * another links to the executions overview filtered to retention policy runs.
 */
using System.Linq;
using Privobex.BuildMaster.Data;
using static Privobex.BuildMaster.Data.Domains;
using Privobex.BuildMaster.RetentionPolicies;
using Privobex.BuildMaster.Web.Controls;
using Privobex.BuildMaster.Web.WebApplication.Controls;
using Privobex.BuildMaster.Web.WebApplication.Controls.Layout;
using Privobex.BuildMaster.Web.WebApplication.Pages.Administration.Executions;
using Privobex.Data;
using Privobex.Security;
using Privobex.Web;
using Privobex.Web.Controls;
using Privobex.Web.Controls.ButtonLinks;
using Privobex.Web.Controls.Layout;
using Privobex.Web.Controls.SimpleHtml;
using Privobex.Web.Handlers;
using Privobex.Web.HttpArgs;
using Privobex.Web.PageFree;
using ActionButtonContainer = Privobex.Web.Controls.Layout.ActionButtonContainer;
using ModalHyperLink = Privobex.Web.Controls.ModalHyperLink;
using StyledTable = Privobex.Web.Controls.StyledTable;

namespace Privobex.BuildMaster.Web.WebApplication.Pages.Administration.Retention
{
    /// <summary>
    /// The overview is a normal page rather than a modal. Like the edit page, it requires the
    /// ManageSystem task.
    /// </summary>
    [CanonicalUrl("/administration/retention/overview")]
    [PageTitle("Retention Policies Overview")]
    [SecuredTaskRequired(BuildMasterSecuredTask.ManageSystem)]
    internal sealed class RetentionPoliciesOverviewPage : BuildMasterSimplePage
    {
        /// <summary>
        /// The page declares no query-string arguments, so its URL carries no parameters.
        /// </summary>
        public static string BuildUrl()
        {
            return HttpArgumentProvider.BuildUrl<RetentionPoliciesOverviewPage>();
        }

        /// <summary>
        /// Passing YNIndicator.Yes is taken to include inactive policies, which are then drawn
        /// struck through and faded.
        /// </summary>
        protected override void CreateChildControls()
        {
            var policies = DB.RetentionPolicies_GetRetentionPolicies(YNIndicator.Yes);

            var table = new StyledTable(new StyledTableHeaderRow("Name", "Retain Count", "Retain Size", "Retain Days", "")) { IsIdRequired = true };
            // Rows appear in the order the database call returns them; nothing here sorts them.
            foreach (var policy in policies)
            {
                // Missing counts, sizes and day counts show as "-". A size gets an " MB" suffix,
                // so a size of 500 shows as "500 MB". Each delete button names the table in
                // UpdateOnClose, and the table is given an id.
                table.Rows.Add(
                    new StyledTableRow(
                        new ModalHyperLink(CreateOrEditRetentionPolicyPage.BuildUrl(policy.RetentionPolicy_Id), policy.GetFriendlyName())
                        {
                            Style = (bool)policy.Active_Indicator ? "" : "opacity: 0.6; text-decoration: line-through;"
                        },
                        policy.Retention_Count?.ToString() ?? "-",
                        policy.Retention_Size.HasValue ? policy.Retention_Size.ToString() + " MB" : "-",
                        policy.Retention_Days_Count?.ToString() ?? "-",
                        new ActionButtonContainer(
                            new SmallRunButton() { Href = RunRetentionNowPage.BuildUrl(policy.RetentionPolicy_Id) },
                            new SmallDeleteActionButton(
                                ActionHandlerDirective.Create<int>(DeleteRetentionPolicy, policy.RetentionPolicy_Id),
                                "Are you sure you want to delete this retention policy?")
                            {
                                UpdateOnClose = table
                            }
                        )
                    )
                );
            }

            // A single placeholder row spans all five columns when the list is empty.
            if (!policies.Any())
            {
                table.Rows.Add(
                    new StyledTableRow(
                        new StyledTableCell("There are no retention policies configured in the system.")
                        {
                            ColumnSpan = 5
                        }
                    )
                );
            }

            // The banner's breadcrumb points back to the Admin overview. The create button calls
            // BuildUrl with no id, so the modal opens with the title "Create Retention Policy" and
            // an empty policy.
            this.MainContent.Add(
                new BuildMasterBanner("Retention Policies") { { "Admin", AdministrationOverviewPage.BuildUrl() } },
                new ContentContainer(
                    table,
                    new ActionButtonContainer(
                        new OpenModalButtonLink() { Href = CreateOrEditRetentionPolicyPage.BuildUrl(), InnerText = "Create New Retention Policy" },
                        new ButtonLink() { Href = ExecutionsOverviewPage.BuildUrl(ExecutionMode.RetentionPolicy), Classes = { "button", "solid", "blue" }, InnerText = "View Purge History" }
                    )
                )
            );
        }

        /// <summary>
        /// This delete takes effect immediately and has no page-level security attribute of its
        /// own.
        /// </summary>
        [AjaxMethod]
        private static void DeleteRetentionPolicy(int policyId)
        {
            // policyId is the row's RetentionPolicy_Id, bound per row by
            // ActionHandlerDirective.Create when the table was built.
            DB.RetentionPolicies_DeleteRetentionPolicy(policyId);
        }
    }
}
