/*
 * Renders an admin page listing the configured providers of one type, chosen by the
 * ProviderTypeCode query-string argument. CreateChildControls validates that code, loads the
 * providers through a stored procedure, and builds a table with one row per provider holding its
 * name, its server and edit, delete and recipe buttons. The number of providers found decides
 * whether the upgrade control shows its license warning, and the create button is placed in that
 * control's ControlsToHide list. GetTags, GetRecipeButtonFromTypeCode and GetPageDescription each
 * branch on the same type code.
 */
using Privobex.BuildMaster.Data;
using static Privobex.BuildMaster.Data.Domains;
using Privobex.BuildMaster.Licensing;
using Privobex.BuildMaster.Web.Controls;
using Privobex.BuildMaster.Web.Security;
using Privobex.BuildMaster.Web.WebApplication.Pages;
using Privobex.BuildMaster.Web.WebApplication.Pages.Administration.Providers;
using Privobex.Data;
using Privobex.Licensing;
using Privobex.Web;
using Privobex.Web.Controls;
using Privobex.Web.HttpArgs;
using Privobex.Web.PageFree;
using System.Linq;
using System.Web;
using System.Web.UI;
using System.Web.UI.WebControls;

namespace Privobex.BuildMaster.Web.WebApplication.Administration.Providers
{
    [AlternateUrl("/Administration/Providers/Overview.aspx", RedirectType = RedirectType.Temporary)]
    [LicenseNotRequired]
    [CanonicalUrl("/administration/providers")]
    [Tag("source-control"), Tag("issue-tracking"), Tag("configuration")]
    internal sealed class Overview : LegacyPageBase
    {
        public Overview()
        {
            this.MasterPageFile = "~/Resources/MasterPages/Blank.master";
        }

        protected override Privobex.Web.ClientResources.ResourceVersion TargetClientScriptVersion
        {
            get { return Privobex.Web.ClientResources.PrivobexLibCR.Versions.jq152; }
        }

        /// <summary>
        /// The page reports ManageProviders as the secured task it performs.
        /// </summary>
        protected override SecuredTask[] TasksPerformed
        {
            get { return new SecuredTask[] { SecuredTask.ManageProviders } ; }
        }
        /// <summary>
        /// The type code travels as the ProviderTypeCode argument, which the query-string property
        /// below receives when the page loads.
        /// </summary>
        public static string BuildUrl(string providerTypeCode) 
        { 
            return BuildBaseUrl<Overview>(Arg("ProviderTypeCode", providerTypeCode)); 
        }

        /// <summary>
        /// Adds one tag derived from the type code; any code other than source control or issue
        /// tracking maps to "databases". Distinct drops the added tag if the base tags already
        /// contain it.
        /// </summary>
        public override System.Collections.Generic.IEnumerable<string> GetTags()
        {
            return base.GetTags().Concat(
                new[] { this.ProviderTypeCode == ProviderTypes.SourceControl ? "source-control" : this.ProviderTypeCode == ProviderTypes.IssueTracking ? "issue-tracking" : "databases" }
            ).Distinct();
        }

        [QueryStringArgument]
        public string ProviderTypeCode { get; set; }

        protected override void CreateChildControls()
        {
            base.CreateChildControls();

            // Runs before the code is used in the title, the provider query, the create link and
            // the upgrade feature code.
            ProviderTypes.Validate(this.ProviderTypeCode);

            this.Title = ProviderTypes.GetName(this.ProviderTypeCode) + " Providers";

            // Both filter arguments are null. The same row collection serves both the license
            // count checks and the grid loop.
            var providersTable = StoredProcs.Providers_GetProviders(this.ProviderTypeCode, null, null).ExecuteDataTable().Rows;
            var createButton = new Privobex.Web.Controls.ButtonLinks.OpenModalButtonLink
            {
                Href = SelectNewProviderTypePage.BuildUrl(ProviderTypeCode),
                InnerText = "Create New " + ProviderTypes.GetName(this.ProviderTypeCode) + " Provider",
                UpdateOnClose = this,
                ModalWidth = 750,
                ModalHeight = 600
            };

            // Any type other than source control, database included, gets the
            // IssueTrackersUnlimited feature code. The warning starts off and is turned on only by
            // the checks below.
            var upgradeControl = new UpgradeOverview
            {
                PlusFeatureCode = ((this.ProviderTypeCode == ProviderTypes.SourceControl) ? UpgradeCodes.SourceControlUnlimited : UpgradeCodes.IssueTrackersUnlimited),
                OverriddenShowLicenseWarning = false, // don't show license warning
                ControlsToHide = { createButton }
            };

            if (this.ProviderTypeCode == ProviderTypes.SourceControl)
            {
                // Source control allows two providers before warning: with no unlimited license, 1
                // provider shows nothing and 2 providers turn the warning on.
                if (LicensingInformation.Instance.SourceControlUnlimited != true && providersTable.Count >= 2)
                    upgradeControl.OverriddenShowLicenseWarning = true;
            }
            else if (this.ProviderTypeCode == ProviderTypes.IssueTracking)
            {
                // Issue tracking warns from the first provider: 0 rows shows nothing, 1 row turns
                // the warning on. Database providers have no check, so their warning stays off.
                if (LicensingInformation.Instance.IssueTrackersUnlimited != true && providersTable.Count >= 1)
                    upgradeControl.OverriddenShowLicenseWarning = true;
            }

            // Two header cells: "Provider" and a blank one above the action buttons.
            var grid = new Privobex.BuildMaster.Web.Controls.BuildMasterStyledTable()
                .AddHeaderRow()
                .AddHeaderCell("Provider")
                .AddHeaderCell();

            string providerServerName;
            foreach (System.Data.DataRow row in providersTable)
            {
                try
                {
                    // A null server id is coalesced to 1. Any exception from the lookup leaves the
                    // name empty instead of failing the whole page.
                    providerServerName = StoredProcs.Environments_GetServer((int)Util.Coalesce(row["ExecuteOn_Server_Id"], 1), 0).ExecuteDataRow()["Server_Name"].ToString();
                }
                catch
                {
                    providerServerName = "";
                }

                // Name and description are HTML-encoded; only the bold and break tags are raw. The
                // server name in parentheses is visible only when the server id is not 1, treating
                // null as 1; for example, id 5 shows "(name)" while null hides it.
                grid.AddRow()
                    .AddCell(
                    new System.Web.UI.LiteralControl("<b>"),
                    new System.Web.UI.LiteralControl { Text = HttpUtility.HtmlEncode(row["Provider_Name"].ToString()) },
                    new System.Web.UI.LiteralControl("</b> "),
                    new System.Web.UI.LiteralControl { Text = "(" + HttpUtility.HtmlEncode(providerServerName) + ")", Visible = 1 != (int)Util.Coalesce(row["ExecuteOn_Server_Id"], 1) },
                    new System.Web.UI.LiteralControl("<br />"),
                    new System.Web.UI.LiteralControl { Text = HttpUtility.HtmlEncode(row["Provider_Description"].ToString()) }
                    );

                // Edit and delete open modals keyed by Provider_Id. The third button depends on
                // the type code and is an empty Control for database providers.
                grid.AddCell(
                    new ActionButtonContainer
                    (
                       new SmallEditButton { NavigateUrl = "/Administration/Providers/EditProvider.aspx?providerId=" + row["Provider_Id"].ToString(), UpdateOnClose = this, ModalWidth = 750, ModalHeight = 600 },
                        new SmallDeleteButton { NavigateUrl = "/Administration/Providers/DeleteProvider.aspx?providerId=" + row["Provider_Id"].ToString(), UpdateOnClose = this, ModalHeight = 240 },
                        GetRecipeButtonFromTypeCode((int)row["Provider_Id"])
                    )
                );
            }

            // A count of 1 means only the header row exists, so no provider rows were added.
            if (grid.Rows.Count == 1)
            {
                grid
                    .AddRow()
                    .AddCell("There are no providers configured.");

                grid.LastCell.ColumnSpan = 3;
            }

            // Order on the page: heading, upgrade notice, grid, then the create button.
            this.MainContent.Add(
                new Privobex.BuildMaster.Web.Controls.PageHeading { Title = this.Title, Description = this.GetPageDescription() },
                upgradeControl,
                grid,
                new ActionButtonContainer(createButton)
            );
        }
        
        /// <summary>
        /// Returns an image-style recipe picker scoped to the page's provider type, with the
        /// provider id set on the matching property (ScmProviderId or IssueTrackingProviderId).
        /// Other types get a plain empty Control, so the action container always receives a third
        /// control.
        /// </summary>
        private Control GetRecipeButtonFromTypeCode(int providerId)
        {
            if (this.ProviderTypeCode == ProviderTypes.SourceControl)
            {
                return new RecipePickerButton(Extensibility.Recipes.RecipeScopes.Source) 
                {
                    DisplayType = RecipePickerButton.DisplayTypes.Image,
                    RecipePropertyInfo = new RecipePropertyInfo { ScmProviderId = providerId }
                };
            }
            else if (this.ProviderTypeCode == ProviderTypes.IssueTracking)
            {
                return new RecipePickerButton(Extensibility.Recipes.RecipeScopes.IssueTracking)
                {
                    DisplayType = RecipePickerButton.DisplayTypes.Image,
                    RecipePropertyInfo = new RecipePropertyInfo { IssueTrackingProviderId = providerId }
                };
            }
            else
                return new Control();
        }

        /// <summary>
        /// Text comes from the type code; any unmatched code yields an empty description.
        /// </summary>
        private string GetPageDescription()
        {
            if (this.ProviderTypeCode == ProviderTypes.SourceControl)
            {
                return "These providers allow BuildMaster to integrate with various source control platforms to facilitate automated builds.";
            }
            else if (this.ProviderTypeCode == ProviderTypes.IssueTracking)
            {
                return "These providers allow BuildMaster to integrate with various issue tracking systems to tie issues to your releases.";
            }
            else if (this.ProviderTypeCode == ProviderTypes.Database)
            {
                return "These providers allow BuildMaster to execute database scripts and manage database change scripts.";
            }
            else
                return string.Empty;
        }
    }
}
