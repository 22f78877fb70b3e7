/*
 * Lets a user pick one or more applications in a modal and then either deactivate or purge them,
 * with the Deactivate query argument choosing the mode. Deactivation runs in the request, one
 * selected id at a time, and then closes the modal. Purging hands the ids to the nested status
 * page, which starts a single background task, and the request redirects to that page. The task
 * writes a static status list under a lock, and each render of the status page reads a copy of it.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Privobex.BuildMaster.Data;
using Privobex.BuildMaster.Web.Controls;
using Privobex.BuildMaster.Web.WebApplication.Controls;
using Privobex.BuildMaster.Web.WebApplication.Pages.Applications;
using Privobex.Diagnostics;
using Privobex.Security;
using Privobex.Web.Controls;
using Privobex.Web.Controls.ButtonLinks;
using Privobex.Web.Controls.Layout;
using Privobex.Web.Controls.SimpleHtml;
using Privobex.Web.HttpArgs;
using Privobex.Web.PageFree;
using ActionButtonContainer = Privobex.Web.Controls.Layout.ActionButtonContainer;
using InfoBox = Privobex.Web.Controls.InfoBox;
using ApplicationPicker = Privobex.BuildMaster.Web.WebApplication.Controls.ApplicationPicker;

namespace Privobex.BuildMaster.Web.WebApplication.Pages.Administration.Applications
{
    [ModalPage]
    [CanonicalUrl("/purge-application")]
    [SecuredTaskRequired(BuildMasterSecuredTask.AdministrationManageApplications)]
    internal sealed class PurgeApplicationPage : BuildMasterSimplePage
    {
        [IdQueryStringArgument(IsOptional = true)]
        public ApplicationId ApplicationId { get; set; }
        
        [YNQueryStringArgument(IsOptional = true)]
        public bool Deactivate { get; set; }

        /// <summary>
        /// The defaults match the optional query arguments, so a call with no arguments builds a
        /// URL for purge mode with no application preselected.
        /// </summary>
        public static string BuildUrl(ApplicationId applicationId = default(ApplicationId), bool deactivate = false)
        {
            return BuildUrlBase<PurgeApplicationPage>(Arg(nameof(ApplicationId), applicationId), Arg(nameof(Deactivate), deactivate));
        }

        protected override void CreateChildControls()
        {
            // One verb drives the title, the button text and the field label, so both modes share
            // a single layout.
            string pageAction = this.Deactivate ? "Deactivate" : "Purge";
            this.Title = pageAction + " Applications";
            ApplicationCache.Invalidate();
            // The id from the query string is preselected, and the multiple attribute lets
            // SelectedApplicationIds return several ids.
            var ctlApplications = new ApplicationPicker(true) { SelectedApplicationId = (int?)this.ApplicationId };
            ctlApplications.Attributes["multiple"] = "multiple";
            var btn = new PostBackButtonLink(pageAction + " Applications", () => 
            {
                if (this.Deactivate)
                {
                    // The ids are deactivated one after another, and an exception leaves the
                    // handler before the modal is closed.
                    foreach (var appId in ctlApplications.SelectedApplicationIds)
                        DB.Applications_DeactivateApplication((int?)appId);

                    this.CloseModalWindow();
                }
                else
                {
                    // Purge returns at once and runs in the background. If a purge is already
                    // running, this selection is not queued, but the redirect still shows the
                    // status of the running purge.
                    PurgeApplicationStatusPage.Purge(ctlApplications.SelectedApplicationIds);
                    Context.Response.Redirect(PurgeApplicationStatusPage.BuildUrl());
                }

            }) { Class = "button solid orange" };

            // Deactivate makes exactly one of the two info boxes visible. The warning links to the
            // backup page and to this same page in deactivate mode.
            this.MainContent.Add(
                new InfoBox(InfoBoxType.Warning, "Purging an application is permanent and cannot be undone. Consider ", new A(BackupApplicationsPage.BuildUrl((int?)this.ApplicationId, null), "backing-up your applications"), " first or ", new A(PurgeApplicationPage.BuildUrl(this.ApplicationId, deactivate: true), "de-activating"), " instead.") { Visible = !this.Deactivate },
                new InfoBox(InfoBoxType.Information, new P("Deactivating an application will cancel all of its releases, deactivate automatic builds, and remove it ", "from navigation and other menus throughout BuildMaster, keeping historical data for the application. ")) { Visible = this.Deactivate },
                new SlimFormField("Applications to " + pageAction + ":", ctlApplications),
                new ActionButtonContainer(
                    btn,
                    new CloseModalButtonLink()
                )
            );
        }

        [ModalPage]
        [PageTitle("Purge Application")]
        [CanonicalUrl("/purge-application-status")]
        private sealed class PurgeApplicationStatusPage : BuildMasterSimplePage
        {
            /// <summary>
            /// This task is non-null while a purge runs, and Purge checks it to refuse a second
            /// concurrent purge.
            /// </summary>
            private static Task updateTask;
            /// <summary>
            /// Each tuple holds an id, a name, a state and a message. Information means pending,
            /// Success means done, and Error carries the exception message. The list is kept after
            /// the task ends, so the last results stay visible until the next purge replaces them.
            /// </summary>
            private static List<(int, string, InfoBlockType, string)> purgingStatus;
            private static readonly object syncLock = new object();

            internal static void Purge(ApplicationId[] selectedApplicationIds)
            {
                if (updateTask != null)
                    return;

                updateTask = Task.Run(async () =>
                {
                    // The list is built inside the task, so a render that runs before this line
                    // sees null or the previous run's list.
                    purgingStatus = selectedApplicationIds.Select(s => (s.Id, s.Name, InfoBlockType.Information, "")).ToList();
                    for (int i = 0; i < purgingStatus.Count; i++)
                    {
                        var appId = purgingStatus[i].Item1;
                        var appName = purgingStatus[i].Item2;
                        try
                        {
                            // Each application gets its own context, and a failure is caught per
                            // item so the loop goes on to the rest.
                            using (var db = new DB.Context { Timeout = 1000 })
                            {
                                await db.Applications_PurgeApplicationDataAsync(appId);
                                // The write takes the same lock that the render uses for its copy.
                                lock (syncLock) purgingStatus[i] = (appId, appName, InfoBlockType.Success, null);
                            }
                        }
                        catch (Exception exp)
                        {
                            lock (syncLock) purgingStatus[i] = (appId, appName, InfoBlockType.Error, exp.Message);
                        }
                    }
                    // Clearing updateTask last is what allows a new Purge call to start once the
                    // work is done.
                    ApplicationCache.Invalidate();
                    updateTask = null;
                });
            }

            public static string BuildUrl()
            {
                return BuildUrlBase<PurgeApplicationStatusPage>();
            }

            protected override void CreateChildControls()
            {
                var statusHtml = new SimpleVirtualCompositeControl(new H2("Purging applications..."));

                List<(int, string, InfoBlockType, string)> snapshot;
                // The list is copied under the lock and rendered outside it. The copy is null when
                // no purge has run in this process.
                lock (syncLock) snapshot = purgingStatus?.ToList();
                if (snapshot != null)
                {
                    foreach (var info in snapshot)
                    {
                        // For example, an app named Web shows "Purging Web..." while it is
                        // pending, "Error purging Web: X" when it fails with message X, and "Web
                        // Purged" on success.
                        var msg = info.Item3 == InfoBlockType.Information
                            ? $"Purging {info.Item2}..."
                            : info.Item3 == InfoBlockType.Error
                             ? "Error purging " + info.Item2 + ": " + info.Item4
                             : $"{info.Item2} Purged";
                        var msgBox = new InfoBlock(msg)
                        {
                            BlockType = info.Item3,
                            Solid = false
                        };
                        statusHtml.Controls.Add(new Div(msgBox));
                    }
                }

                // The status list is wrapped in an AjaxContentRenderer with RefreshInterval 1000,
                // so progress is re-read from the static list while the modal stays open.
                this.MainContent.Add(
                    new AjaxContentRenderer(statusHtml)
                    {
                        RefreshInterval = 1000
                    },
                    new ActionButtonContainer
                    (
                        new CloseModalButtonLink()
                    )
                );
            }
        }
    }
}
