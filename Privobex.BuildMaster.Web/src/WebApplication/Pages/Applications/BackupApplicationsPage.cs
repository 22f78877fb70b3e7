/*
 * Modal form that backs up one or more applications into a package in a chosen package source.
 * Application names are shown as tags and mapped back to ids on submit. The selected ids, a
 * version built from the current UTC time, the chosen source and IncludeHistory go into an
 * ExportApplicationExecution, which is serialized and saved as a manual "Backup Application"
 * execution. The modal then closes and the user is sent to that execution's progress page.
 */
using System;
using System.Linq;
using Privobex.BuildMaster.Applications.ImportExport;
using Privobex.BuildMaster.Data;
using Privobex.BuildMaster.Web.WebApplication.Controls;
using Privobex.BuildMaster.Web.WebApplication.Controls.Packages;
using Privobex.BuildMaster.Web.WebApplication.PageFree;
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
using Privobex.BuildMaster.Web.WebApplication.Pages.SecureResources;
using Privobex.BuildMaster.Web.WebApplication.Pages.Executions;

namespace Privobex.BuildMaster.Web.WebApplication.Pages.Applications
{
    [PageTitle("Backup Applications")]
    [CanonicalUrl("/backup-application")]
    [ModalPage(MinimumWidth = 650, MinimumHeight = 400)]
    [SecuredTaskRequired(BuildMasterSecuredTask.Applications_Configuration)]
    internal sealed class BackupApplicationsPage : BuildMasterSimplePage
    {
        /// <summary>
        /// Optional; when it matches a known application, that application's name is preselected as
        /// a tag.
        /// </summary>
        [QueryStringArgument(IsOptional = true)]
        public int? ApplicationId { get; set; }
        /// <summary>
        /// Optional; passed to the picker as its initial selection.
        /// </summary>
        [QueryStringArgument(IsOptional = true)]
        public int? PackageSourceId { get; set; }

        public static string BuildUrl(int? applicationId = null, int? packageSourceId = null) => HttpArgumentProvider.BuildUrl<BackupApplicationsPage>(Arg("ApplicationId", applicationId), Arg("PackageSourceId", packageSourceId));

        protected override void CreateChildControls()
        {
            // Id-to-name map that feeds both the tag choices and the reverse lookup made on
            // submit.
            var applications = ApplicationCache.GetApplications(true).ToSortedList(a => a.Application_Id, a => a.Application_Name);
            // Tag choices are the names in alphabetical order; the initial tag list is empty when
            // no ApplicationId was given or the id is not in the map.
            var txtApplications = new TagTextBox(applications.Values.OrderBy(a => a), this.ApplicationId.HasValue && applications.TryGetValue(this.ApplicationId.Value, out var appName) ? new[] { appName } : Enumerable.Empty<string>());

            var ddlPackageSource = new PackageSourcePicker(this.PackageSourceId);

            this.MainContent.Add(
                InfoBox.Info(
                    "Backing-up an application will create a package with all of the application's configuration and history to the target package source. ",
                    "See our ", PrivobexDocsLink.BackingUpRestoringApplications("Backing Up & Restoring Applications Documentation"), " to learn more."
                ),
                new SlimFormField("Applications:", txtApplications),
                new Div(new SlimFormField("Package source:", new Div(ddlPackageSource) { Style = "width: 80%; display: inline-block;" }, " ", new A(ListSecureResourcesPage.BuildUrl(), "create...") { Target = "_top" })) { Class = "source" },
                new ActionButtonContainer(
                    new PostBackButtonLink
                    {
                        InnerText = "Backup Applications",
                        ClickAsync = async () =>
                        {
                            // With no tags selected the click just returns, with no message and no
                            // execution.
                            if (txtApplications.SelectedTags.Count == 0)
                                return;

                            // Reverse map from name to id, because the tag box only returns names.
                            var names = applications.ToDictionary(a => a.Value, a => a.Key);

                            // Resolves the picker's current id against the available package
                            // sources; if nothing matches, the click returns without doing
                            // anything.
                            var source = SDK.GetPackageSources().FirstOrDefault(s => s.ResourceInfo.Id == ddlPackageSource.PackageSourceId);
                            if (source is null)
                                return;

                            var now = DateTime.UtcNow;
                            // Builds the version from two-digit year and month, then day, then the
                            // minute of the UTC day; for example, 13:05 UTC gives 785 as the last
                            // segment.
                            var version = now.ToString("yyMM.dd.") + ((int)now.TimeOfDay.TotalMinutes).ToString();

                            // IncludeHistory is always true here; PackageName is set to null.
                            var options = new ExportApplicationExecution
                            {
                                ApplicationIds = txtApplications.SelectedTags.Select(t => names[t]).ToArray(),
                                PackageName = null,
                                PackageVersion = version,
                                PackageSourceId = source.ResourceInfo.Id,
                                IncludeHistory = true
                            };

                            // The execution stores the options as persisted-object XML, and its
                            // new id is taken from the nullable result.
                            var executionId = (await new DB.Context(false).Executions_CreateManualExecutionAsync("Backup Application", Persistence.SerializeToPersistedObjectXml(options))).Value;
                            // Closes the modal and points the parent window at the progress page
                            // for the execution just created.
                            this.CloseModalWindow(ExecutionInProgressPage.BuildUrl(executionId));
                        }
                    },
                    new CloseModalButtonLink()
                )
            );
        }
    }
}
