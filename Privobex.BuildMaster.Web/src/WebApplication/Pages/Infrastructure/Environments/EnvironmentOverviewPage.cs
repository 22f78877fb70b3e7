/*
 * Lists the environment hierarchy for administrators. It offers a toggle for inactive
 * environments, a setup hint when no table is shown, and buttons to resequence or create
 * environments. The table starts from no parent environment, and IncludeInactive decides whether
 * it lists inactive entries. A separate query over all environments decides whether the toggle is
 * worth showing at all. The table's own Visible value then decides whether the help box or the
 * Resequence button appears. The whole button row also requires EnvironmentEdit and disabled
 * infrastructure sync.
 */
using Privobex.BuildMaster.Data;
using Privobex.BuildMaster.Web.Controls;
using Privobex.BuildMaster.Web.Controls.Extensions;
using Privobex.BuildMaster.Web.Security;
using Privobex.BuildMaster.Web.WebApplication.Controls;
using Privobex.Data;
using Privobex.Security;
using Privobex.Web;
using Privobex.Web.Controls;
using Privobex.Web.Controls.ButtonLinks;
using Privobex.Web.Controls.Layout;
using Privobex.Web.Controls.SimpleHtml;
using Privobex.Web.HttpArgs;
using Privobex.Web.PageFree;
using System.Linq;
using ActionButtonContainer = Privobex.Web.Controls.Layout.ActionButtonContainer;
using InfoBox = Privobex.Web.Controls.InfoBox;

namespace Privobex.BuildMaster.Web.WebApplication.Pages.Infrastructure.Environments
{
    [CanonicalUrl("/administration/environments")]
    [PageTitle("Environments")]
    internal sealed class EnvironmentOverviewPage : BuildMasterSimplePage
    {
        [QueryStringArgument(IsOptional = true)]
        public bool? IncludeInactive { get; set; }

        /// <summary>
        /// Builds the bare page URL with no query arguments, so IncludeInactive is absent and
        /// treated as false.
        /// </summary>
        public static string BuildUrl(int? serverRoleId = null) => BuildMasterSimplePage.BuildUrlBase<EnvironmentOverviewPage>();
        /// <summary>
        /// Used by the toggle link to reload this page with an explicit IncludeInactive value.
        /// </summary>
        public static string BuildUrl(bool includeInactive) => HttpArgumentProvider.BuildUrl<EnvironmentOverviewPage>(Arg(nameof(IncludeInactive), includeInactive));

        protected override void CreateChildControls()
        {
            // Passing null as the environment makes the table start at the top of the hierarchy
            // rather than under one environment.
            var ctlDescendantTable = new DescendantEnvironmentsTable(null, this.IncludeInactive ?? false);

            // The check covers every environment, not only the ones shown, so the toggle appears
            // whenever any inactive environment exists.
            var hasInactive = DB.Environments_GetEnvironments().Any(e => e.Active_Indicator == YNIndicator.No);

            this.MainContent.Add(
                new SimpleAdministrationBanner(this.Title),

                new ContentContainer(
                    new InfrastructureSyncWarningBox(),
                    new ActionButtonContainer(new A(BuildUrl(!(this.IncludeInactive ?? false)), this.IncludeInactive == true ? "hide inactive" : "show inactive"))
                    {
                        // When nothing is inactive the toggle would change nothing, so it is
                        // hidden.
                        Visible = hasInactive
                    },
                    ctlDescendantTable,
                    new InfoBox(
                        InfoBoxType.Information,
                        "You must have at least one environment configured for BuildMaster to function properly. An environment is " +
                        "a logical grouping of Servers, and generally describes one stage of the development process. See our ",
                        PrivobexDocsLink.Environments("Environments Documentation"),
                        " for more information.")
                    {
                        Visible = !ctlDescendantTable.Visible
                    },
                    new ActionButtonContainer(
                        new ButtonLink
                        {
                            InnerText = "Resequence Environments",
                            Href = ResequenceEnvironmentsPage.BuildUrl(),
                            Class = "button solid grey",
                            Visible = ctlDescendantTable.Visible
                        },
                        new OpenModalButtonLink
                        {
                            InnerText = "Create Environment",
                            Href = CreateOrEditEnvironmentPage.BuildUrl(),
                            ModalHeight = 300
                        }
                    )
                    {
                        // Create and Resequence are both hidden from users without EnvironmentEdit
                        // and whenever infrastructure sync is enabled.
                        Visible = WebUserContext.CanPerformTask(BuildMasterSecuredTask.EnvironmentEdit) 
                            && !BuildMasterConfig.InfrastructureSync.Enabled
                    }
                )
            );
        }
    }
}
