/*
 * Renders a modal page that backs up applications, with their history, to a package source the
 * user picks. The page shows a warning, a link to pick specific applications instead, and a
 * package source picker preselected from the optional query string value. Clicking the button
 * looks up the chosen source and builds an export request covering every application id returned
 * at click time. It then records that request as a manual execution and closes the modal to the
 * execution's progress page.
 */
using System;
using System.Linq;
using Privobex.BuildMaster.Applications.ImportExport;
using Privobex.BuildMaster.Data;
using Privobex.BuildMaster.Web.WebApplication.Controls;
using Privobex.BuildMaster.Web.WebApplication.Controls.Packages;
using Privobex.BuildMaster.Web.WebApplication.PageFree;
using Privobex.BuildMaster.Web.WebApplication.Pages.Builds;
using Privobex.BuildMaster.Web.WebApplication.Pages.Executions;
using Privobex.BuildMaster.Web.WebApplication.Pages.SecureResources;
using Privobex.Security;
using Privobex.Serialization;
using Privobex.Web;
using Privobex.Web.Controls;
using Privobex.Web.Controls.ButtonLinks;
using Privobex.Web.Controls.Layout;
using Privobex.Web.Controls.SimpleHtml;
using Privobex.Web.Handlers;
using Privobex.Web.HttpArgs;
using Privobex.Web.PageFree;

namespace Privobex.BuildMaster.Web.WebApplication.Pages.Applications
{
    /// <summary>
    /// The attributes set the route, open the page as a modal of at least 650 by 400, and require
    /// the Applications_Configuration secured task to use it.
    /// </summary>
    [PageTitle("Backup All Applications")]
    [CanonicalUrl("/backup-all-applications")]
    [ModalPage(MinimumWidth = 650, MinimumHeight = 400)]
    [SecuredTaskRequired(BuildMasterSecuredTask.Applications_Configuration)]
    internal sealed class BackupAllApplicationsPage : BuildMasterSimplePage
    {
        /// <summary>
        /// This is optional, so opening the page without it leaves the picker with a null
        /// preselection.
        /// </summary>
        [QueryStringArgument(IsOptional = true)]
        public int? PackageSourceId { get; set; }

        /// <summary>
        /// Callers can pass a source id so the picker opens with that source already selected; the
        /// default of null builds the URL without one.
        /// </summary>
        public static string BuildUrl(int? packageSourceId = null) => HttpArgumentProvider.BuildUrl<BackupAllApplicationsPage>(Arg("PackageSourceId", packageSourceId));

        protected override void CreateChildControls()
        {
            // The click handler captures this picker instance, so it reads the source the user
            // chose before posting back, not the query string value.
            var ddlPackageSource = new PackageSourcePicker(this.PackageSourceId);

            this.MainContent.Add(
                InfoBox.Warning(
                    "This will back-up all active applications (including configuration and history) to the target package source. ",
                    "See our ", PrivobexDocsLink.BackingUpRestoringApplications("Backing Up & Restoring Applications Documentation"), " to learn more about backing-up and restoring applications."
                ),
                new Div(
                    new SlimFormField("Applications:", "all [", new A(BackupApplicationsPage.BuildUrl(), "select specific application(s)"), "]"),
                    new SlimFormField("Package source:", new Div(ddlPackageSource) { Style = "width: 80%; display: inline-block;" }, " ", new A(ListSecureResourcesPage.BuildUrl(), "create...") { Target = "_top" })
                )
                { Class = "source" },
                new ActionButtonContainer(
                    new PostBackButtonLink
                    {
                        InnerText = "Backup Applications",
                        ClickAsync = async () =>
                        {
                            // The context is disposed once the execution row is created.
                            using (var db = new DB.Context())
                            {
                                // The picker value is matched against the known sources; if
                                // nothing matches, the click just returns with no message and the
                                // modal stays open.
                                var source = SDK.GetPackageSources().FirstOrDefault(p => p.ResourceInfo.Id == ddlPackageSource.PackageSourceId);
                                if (source is null)
                                    return;

                                // The time is read once so the date part and the minutes part come
                                // from the same instant and cannot fall on either side of
                                // midnight.
                                var now = DateTime.UtcNow;
                                // Version is "yyMM.dd." plus whole minutes since UTC midnight,
                                // e.g. 14:05 on the 3rd of March 2025 gives "2503.03.845"; two
                                // backups in the same minute get the same version.
                                var version = now.ToString("yyMM.dd.") + ((int)now.TimeOfDay.TotalMinutes).ToString();

                                // Application ids are fetched when the button is clicked, so an
                                // application added after the modal opened is still included;
                                // IncludeHistory asks the export to carry history along with
                                // configuration.
                                var options = new ExportApplicationExecution
                                {
                                    ApplicationIds = (await db.Applications_GetApplicationsAsync(null)).Select(a => a.Application_Id).ToArray(),
                                    PackageVersion = version,
                                    PackageSourceId = source.ResourceInfo.Id,
                                    IncludeHistory = true
                                };

                                // The options are stored as XML on a manual execution; the export
                                // itself runs later, and the modal closes to that execution's
                                // progress page.
                                var executionId = (await db.Executions_CreateManualExecutionAsync("Backup Application", Persistence.SerializeToPersistedObjectXml(options))).Value;
                                this.CloseModalWindow(ExecutionInProgressPage.BuildUrl(executionId));
                            }
                        }
                    },
                    new CloseModalButtonLink()
                )
            );
        }
    }
}
