/*
 * Modal that queues a manual execution pulling external issues from one issue source, chosen by
 * the IssueSourceId query argument. When the source is bound to an application, that application
 * is fixed and shown as text. Otherwise a dropdown lists the applications the user may view
 * advisories for, and posting it back rebuilds the release picker for the chosen one. Pressing
 * Refresh builds an IssueSourceExecution from the source, application and optional release,
 * serializes it to XML, creates a manual execution, and closes the modal toward the execution
 * progress page, carrying RedirectUrl along.
 */
using System.Linq;
using Privobex.BuildMaster.Data;
using Privobex.BuildMaster.Web.Controls;
using Privobex.BuildMaster.Web.Security;
using Privobex.BuildMaster.Web.WebApplication.Pages.Executions;
using Privobex.Security;
using Privobex.Serialization;
using Privobex.Web.Controls;
using Privobex.Web.Controls.ButtonLinks;
using Privobex.Web.Controls.Layout;
using Privobex.Web.Controls.SimpleHtml;
using Privobex.Web.HttpArgs;
using Privobex.Web.PageFree;
using ActionButtonContainer = Privobex.Web.Controls.Layout.ActionButtonContainer;

namespace Privobex.BuildMaster.Web.WebApplication.Pages.Issues
{
    [Privobex.Web.PageFree.ModalPage]
    [Privobex.Web.PageFree.CanonicalUrl("/administration/issue-sources/pull")]
    [Privobex.Web.PageFree.PageTitle("Refresh External Issues")]
    [Privobex.Security.SecuredTaskRequired(BuildMasterSecuredTask.ManageIssueSources)]
    internal sealed class RefreshExternalIssuesPage : BuildMasterSimplePage
    {
        [QueryStringArgument]
        public int IssueSourceId { get; set; }
        [QueryStringArgument(IsOptional = true)]
        public string RedirectUrl { get; set; }

        public static string BuildUrl(int issueSourceId, string redirectUrl = null)
        {
            return HttpArgumentProvider.BuildUrl<RefreshExternalIssuesPage>(Arg(nameof(IssueSourceId), issueSourceId), Arg(nameof(RedirectUrl), redirectUrl));
        }

        protected override void CreateChildControls()
        {
            // An unknown id returns before any control is added, leaving an empty modal.
            var issueSource = DB.IssueSources_GetIssueSource(IssueSourceId);
            if (issueSource == null)
                return;

            // The leading item's empty value stands for all applications.
            var ddlApplications = new SelectList(
                new[] { new SelectListItem("Sync all applications", "") }.Concat(
                    from a in ApplicationCache.GetApplications()
                    where WebUserContext.CanPerformTask(BuildMasterSecuredTask.ViewAdvisories, null, a.Application_Id)
                    orderby a.ApplicationGroup_Name, a.Application_Name
                    select new SelectListItem(
                        a.Application_Name,
                        a.Application_Id.ToString(),
                        issueSource.Application_Id == a.Application_Id,
                        a.ApplicationGroup_Name)
                    )
            )
            {
                // AutoPostBack lets a new application choice come back to the server, where the
                // release picker is rebuilt from the new SelectedValue. The dropdown is shown only
                // for sources not bound to an application.
                AutoPostBack = true,
                Visible = issueSource.Application_Id == null
            };

            var ddlReleases = new ReleasePicker()
            {
                ApplicationId = issueSource.Application_Id ?? AH.ParseInt(ddlApplications.SelectedValue) ?? 0,
                OnlyActiveReleases = true,
                AllowAllReleases = true,
                AllReleasesText = "Sync all active releases"
            };

            PostBackButtonLink pullLink = new PostBackButtonLink(
               text: "Refresh Issues",
               action: () =>
               {
                   // Read again at click time so the submitted dropdown value is used; unlike the
                   // picker there is no 0 fallback, so this can stay null.
                   int? applicationId = issueSource.Application_Id ?? AH.ParseInt(ddlApplications.SelectedValue);

                   // With no release number selected no lookup is made and ReleaseId stays null.
                   var release = ddlReleases.SelectedReleaseNumber != null
                        ? DB.Releases_GetReleaseSlim(applicationId, ddlReleases.SelectedReleaseNumber)
                        : null;

                   // execute issue query
                   var issueSourceExecution = new Privobex.BuildMaster.Windows.ServiceApplication.Issues.IssueSourceExecution
                   {
                       IssueSourceId = issueSource.IssueSource_Id,
                       ApplicationId = applicationId,
                       ReleaseId = release?.Release_Id
                   };

                   // .Value throws InvalidOperationException if the call returns no execution id.
                   var executionId = DB.Executions_CreateManualExecution(
                       "Issue Source Refresh",
                       Persistence.SerializeToPersistedObjectXml(issueSourceExecution)
                       ).Value;

                   // RedirectUrl is passed on so the progress page can send the user onward once
                   // it is done.
                   this.CloseModalWindow(ExecutionInProgressPage.BuildUrl(executionId, this.RedirectUrl));
               }
           );

            // The Application field holds both the dropdown and the bound application's name, and
            // their Visible flags ensure exactly one shows.
            this.MainContent.Add(
                new SlimFormField("Issue source:", issueSource.IssueSource_Name),
                new SlimFormField("Application:", ddlApplications, new LiteralHtml(issueSource.Application_Name) { Visible = issueSource.Application_Id != null }),
                new SlimFormField("Release:", ddlReleases),
                new ActionButtonContainer(
                    pullLink,
                    new CloseModalButtonLink() { InnerText = "Cancel" }
                )
            );
        }
    }

}
