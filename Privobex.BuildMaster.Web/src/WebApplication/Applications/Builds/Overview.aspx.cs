/*
 * Entry page that never renders content of its own. On load it sends the user to the most recently
 * promoted active build of the application, or to the application overview when there is none.
 */
using System;
using System.Linq;

using Privobex.BuildMaster.Data;
using static Privobex.BuildMaster.Data.Domains;
using Privobex.BuildMaster.Extensibility.Gadgets;
using Privobex.BuildMaster.Web.Controls;
using Privobex.BuildMaster.Web.WebApplication.Pages.Applications;
using Privobex.Web.Controls.SimpleHtml;
using Privobex.BuildMaster.Web.Security;

namespace Privobex.BuildMaster.Web.WebApplication.Applications.Builds
{
    [Tag("builds")]
    public sealed class Overview : BuildPageBase
    {
        public Overview()
        {
            this.Load += (s, e) =>
            {
                var activeBuilds = StoredProcs.Builds_GetBuilds(this.ApplicationId, null, BuildStatus.Active).Execute();
                // With no active builds there is nothing to show, so the page falls back to the
                // application overview.
                if (!activeBuilds.Any())
                {
                    this.Response.Redirect(ApplicationOverviewPage.BuildUrl(this.ApplicationId));
                    return;
                }

                var list = activeBuilds.ToList();
                // The negated comparison sorts the newest promotion first; a build never promoted
                // gets the default date and ends up last.
                list.Sort((a, b) => -DateTime.Compare(a.Current_Promoted_Date ?? new DateTime(), b.Current_Promoted_Date ?? new DateTime()));

                // redirect to the first build
                this.Response.Redirect(WUtil.RoutedUrl<Build>("releaseNumber=" + list[0].Release_Number, "buildNumber=" + list[0].Build_Number));
            };
        }

        protected override SecuredTask[] TasksPerformed { get { return new SecuredTask[] { SecuredTask.BuildView }; } }
    }
}
