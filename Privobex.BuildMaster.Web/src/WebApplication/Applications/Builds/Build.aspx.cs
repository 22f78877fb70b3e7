/*
 * Loads one build by application, release and build number, and fails if either the build or the
 * application's build-scoped dashboard is missing. It then fills MainContent with the breadcrumb,
 * creator line, status notices, the dashboard host, navigation links, a reject prompt and a recipe
 * picker. ApplicationId and ReleaseNumber come from the release base page, and BuildNumber is the
 * raw buildNumber query value. PartialRender answers fragment requests separately, drawing the
 * release notes gadget for the same build.
 */
using System;
using System.Linq;
using System.Web.UI;
using Privobex.Data;
using Privobex.BuildMaster.Data;
using Privobex.BuildMaster.Extensibility.Gadgets;
using Privobex.BuildMaster.Web.Controls;
using Privobex.BuildMaster.Web.Controls.Extensions;
using Privobex.BuildMaster.Web.WebApplication;
using Privobex.BuildMaster.Web.WebApplication.Controls;
using Privobex.BuildMaster.Web.WebApplication.Pages.Applications;
using Privobex.Web.Controls;
using Privobex.Web.Controls.ButtonLinks;
using Privobex.Web.Controls.SimpleHtml;
using Privobex.BuildMaster.Web.Security;
using Privobex.BuildMaster.Extensibility.Recipes;
using Privobex.BuildMaster.Web.WebApplication.Applications.Releases;
using InfoBox = Privobex.BuildMaster.Web.Controls.InfoBox;

namespace Privobex.BuildMaster.Web.WebApplication.Applications.Builds
{
    /// <summary>
    /// Dashboard page for a single build, chosen by release and build number from the query string.
    /// </summary>
    [Tag("builds")]
    [Pages.ApplicationNavigationCategory(WebApplication.Controls.CoreLayout.PrimaryApplicationNavigationCategory.Builds)]
    internal sealed class Build : BuildPageBase
    {
        /// <summary>
        /// Only BuildView is needed to open the page; permission to reject is checked later, when
        /// deciding whether the reject prompt is shown.
        /// </summary>
        protected override SecuredTask[] TasksPerformed { get { return new SecuredTask[] { SecuredTask.BuildView }; } }

        protected override void CreateChildControls()
        {
            // Only the first row returned is used, and BuildNumber is passed as the unparsed query
            // string.
            var build = StoredProcs.Builds_GetBuild(
                this.ApplicationId,
                this.ReleaseNumber,
                this.BuildNumber
            ).Execute().FirstOrDefault();

            // Stops the request before any control is built, so the code below can use build
            // without null checks.
            if (build == null)
                throw new InvalidOperationException("Build not found.");

            // For example, application "Web", release "1.2" and build "7" give the title "Web 1.2
            // Build 7".
            this.Title = string.Format("{0} {1} Build {2}", build.Application_Name, build.Release_Number, build.Build_Number);

            // The build-scoped dashboard of the application is required, and the page throws if
            // there is none.
            var dash = DataTableExtensions.AsStrongTyped<Data.Tables.Dashboards>(
                StoredProcs.Dashboards_GetDashboard(this.ApplicationId, Data.Domains.DashboardScopes.Build).ExecuteDataTable()
            ).FirstOrDefault();

            // Unlike the missing-build case, this exception carries no message.
            if (dash == null)
                throw new InvalidOperationException();

            // This context is handed to the dashboard host below; PartialRender builds its own
            // context from the same three values.
            var gadgetContext = new GadgetContext(this.ApplicationId, this.ReleaseNumber, this.BuildNumber);

            // The reject link opens RejectBuild.aspx as a 300-pixel modal for the same release and
            // build.
            var editButton = new OpenModalButtonLink
            {
                InnerText = string.Format("Reject Build #{0}", this.BuildNumber),
                Href = "RejectBuild.aspx?releaseNumber=" + this.ReleaseNumber + "&buildNumber=" + this.BuildNumber,
                ModalHeight = 300
            };

            var bc = new Breadcrumb();
            // The breadcrumb is keyed by the same application, release and build values used to
            // load the build.
            bc.AddBuildLinks(this.ApplicationId, this.ReleaseNumber, this.BuildNumber);

            // Controls render in argument order. The edit link appears only when dashboard editing
            // is enabled in WebConfig. The Issues link targets the whole release, not the build.
            // The reject prompt shows only while the status is Active and the user holds
            // BuildReject in this application. The recipe picker gets the build number through
            // Util.Int.ParseN rather than the raw string.
            this.MainContent.Add(
                bc,
                new Div("build created by ", build.CreatedBy_User_Name, " on ", WUtil.FormatUtcDateTime(build.CreatedOn_Date))
                {
                    Class = "sub-breadcrumb-container"
                },
                new InfoBox(
                    InfoBox.InfoBoxTypes.Error,
                    new P(string.Format("This build was rejected on {0}.", WUtil.FormatFriendlyUserActionTime(build.RejectedBy_User_Name, build.Rejected_Date))),
                    new I(build.Rejection_Notes ?? "")
                )
                {
                    // The rejection notice only appears once a rejection date is set, and missing
                    // notes show as empty text.
                    Visible = build.Rejected_Date != null
                },
                new InfoBox(
                    InfoBox.InfoBoxTypes.Success,
                    new P("This build has been marked as deployed to its final environment.")
                )
                {
                    Visible = build.BuildStatus_Name == Privobex.BuildMaster.Data.Domains.BuildStatus.Deployed
                },
                new DashboardHost(dash.Dashboard_Id, gadgetContext),
                new HyperLinkButton
                {
                    Text = "Edit Dashboard",
                    NavigateUrl = WUtil.RoutedUrl<Dashboard.Edit>(
                        "releaseNumber=" + this.ReleaseNumber,
                        "buildNumber=" + this.BuildNumber
                    ),
                    Visible = WebConfig.DashboardEditingEnabled
                },
                new HyperLinkButton { Text = "Issues", NavigateUrl = Pages.Issues.IssuesOverviewPage.BuildUrl(this.ApplicationId, this.ReleaseNumber) },
                new InfoBox() 
                {
                    BoxType = InfoBox.InfoBoxTypes.Warning,
                    Visible = 
                        object.Equals(build.BuildStatus_Name, Data.Domains.BuildStatus.Active) &&
                        WebUserContext.Current.IsAuthorizedForTaskInApp(SecuredTask.BuildReject, this.ApplicationId),
                    Controls = 
                    {
                        new P("To prevent this build from progressing any further, it may be rejected."),
                        new ActionButtonContainer(editButton)
                    }
                },
                new RecipePickerButton(RecipeScopes.Build)
                {
                    RecipePropertyInfo = new RecipePropertyInfo
                    {
                        BuildNumber = Util.Int.ParseN(this.BuildNumber),
                        ReleaseNumber = this.ReleaseNumber,
                        ApplicationId = this.ApplicationId
                    }
                }
            );
        }

        /// <summary>
        /// A partial render request for "release-notes" draws only the release notes gadget, and
        /// any other key goes to the base page.
        /// </summary>
        protected override void PartialRender(HtmlTextWriter writer, string data)
        {
            // The key is compared exactly, so null, differently cased or any other values fall
            // through to the base page.
            if (data == "release-notes")
            {
                // A new gadget and context are created for each request, and the full-size control
                // is written straight to the writer without joining the page's control tree.
                new ReleaseNotesGadget()
                    .CreateFullSizeGadgetControl(new GadgetContext(this.ApplicationId, this.ReleaseNumber, this.BuildNumber))
                    .RenderControl(writer);
            }
            else
            {
                // Keys this page does not recognise keep the base page's partial-render behaviour.
                base.PartialRender(writer, data);
            }
        }
    }
}
