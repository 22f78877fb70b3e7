/*
 * Shows a modal form for picking applications and a package source, then queues an "Export
 * Application" execution that exports those applications, with history, to the source's feed.
 * Applications are loaded once as an id-to-name sorted list, and the tag box works on names. When
 * the backup button posts back, the local saveAndClose function maps the selected names back to
 * ids, stamps a version from the current UTC time, and stores the serialized export settings as a
 * manual execution. The optional query arguments preselect an application and a source and are
 * carried into the "create..." and "Advanced Export..." links.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Privobex.BuildMaster.Data;
using Privobex.BuildMaster.Web.WebApplication.Controls.Packages;
using Privobex.BuildMaster.Web.WebApplication.Pages.Administration.PackageSources;
using Privobex.Data;
using Privobex.Security;
using Privobex.Web.Controls;
using Privobex.Web.Controls.ButtonLinks;
using Privobex.Web.Controls.Layout;
using Privobex.Web.Controls.SimpleHtml;
using Privobex.Web.HttpArgs;
using Privobex.Web.PageFree;
using Div = Privobex.Web.Controls.SimpleHtml.Div;

namespace Privobex.BuildMaster.Web.WebApplication.Pages.Applications
{
    [PageTitle("Backup Application Version")]
    [CanonicalUrl("/backup-application")]
    [ModalPage(MinimumWidth = 650, MinimumHeight = 400)]
    [SecuredTaskRequired(BuildMasterSecuredTask.ManageReleases)]
    internal sealed class BackupApplicationPage : BuildMasterSimplePage
    {
        [QueryStringArgument(IsOptional = true)]
        public int? ApplicationId { get; set; }
        [QueryStringArgument(IsOptional = true)]
        public int? PackageSourceId { get; set; }

        public static string BuildUrl(int? applicationId = null, int? packageSourceId = null) => HttpArgumentProvider.BuildUrl<BackupApplicationPage>(Arg(nameof(ApplicationId), applicationId), Arg(nameof(PackageSourceId), packageSourceId));

        protected override async Task CreateChildControlsAsync()
        {
            // The map is keyed by id so the query-string id can be looked up here, and inverted
            // later to resolve the tag names the user picks.
            var applications = (await new DB.Context(false).Applications_GetApplicationsAsync(null, true)).ToSortedList(a => a.Application_Id, a => a.Application_Name);
            IEnumerable<string> selection;
            // An application is preselected only when an id was passed and it exists in the list;
            // an unknown id leaves the selection empty.
            if (this.ApplicationId is int selectedApplicationId && applications.TryGetValue(selectedApplicationId, out var selectedTag))
                selection = new[] { selectedTag };
            else
                selection = Enumerable.Empty<string>();
            var txtApplications = new TagTextBox(applications.Values.OrderBy(a => a), selection);

            var ddlPackageSource = new PackageSourcePicker
            {
                PackageSourceId = this.PackageSourceId
            };

            async Task saveAndClose()
            {
                // With no application selected, the click does nothing and the modal stays open.
                if (txtApplications.SelectedTags.Count == 0)
                    return;

                // Reverse lookup so each selected tag name resolves to its application id.
                var names = applications.ToDictionary(a => a.Value, a => a.Key);
                var source = DB.PackageSources_GetPackageSource(AH.ParseInt(ddlPackageSource.SelectedValue));
                // No execution is queued when no package source matches the picker's value.
                if (source == null)
                    return;

                var now = DateTime.UtcNow;
                // The last segment is the minutes elapsed since UTC midnight, so at 14:30 on day
                // 05 the version is "yyMM.05.870" (14 × 60 + 30 = 870).
                var dateTag = $"{now:yyMM}.{now:dd}.{(int)now.TimeOfDay.TotalMinutes}";

                var execution = new Privobex.BuildMaster.Applications.ImportExport.ExportApplicationExecution
                {
                    ApplicationIds = txtApplications.SelectedTags.Select(t => names[t]).ToArray(),
                    PackageName = null,
                    PackageVersion = dateTag,
                    UniversalFeedUrl = source.Feed_Url,
                    ProGetCredentials = source.Credential_Name,
                    IncludeHistory = true
                };

                int executionId = (await new DB.Context(false).Executions_CreateManualExecutionAsync(
                    "Export Application",
                    Privobex.Serialization.Persistence.SerializeToPersistedObjectXml(execution),
                    null
                    )).Value;
                // Closes the modal and sends the opener to the progress page for the new
                // execution.
                this.CloseModalWindow(Privobex.BuildMaster.WebApplication.Pages.Executions.ExecutionInProgressPage.BuildUrl(executionId, null));
            }

            this.MainContent.Add(
                new SlimFormField("Applications:", txtApplications),
                new Div(new SlimFormField("Package source:", new Div(ddlPackageSource) { Style = "width: 80%; display: inline-block;" }, " ", new A(EditPackageSourcePage.BuildUrl(null, BuildUrl(this.ApplicationId, this.PackageSourceId)), "create..."))) { Class = "source" },
                new ActionButtonContainer(
                    new LeftAlignedButtonContainer(new ButtonLink(ExportApplicationPage.BuildUrl(this.ApplicationId, null), "Advanced Export...")),
                    new PostBackButtonLink { InnerText = "Backup Application", ClickAsync = saveAndClose },
                    new CloseModalButtonLink()
                )
            );
        }
    }
}
