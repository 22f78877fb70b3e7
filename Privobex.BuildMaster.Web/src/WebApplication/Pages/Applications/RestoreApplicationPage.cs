/*
 * Lets a user pick an application backup package from a package source and queue a background
 * execution that restores it. The name picker is built on the source picker, and the version
 * picker on both. When Restore is clicked, the handler checks the overwrite mode against existing
 * applications and resolves the chosen source. It then serializes an ImportApplicationExecution to
 * persisted-object XML, creates a manual execution from it, and closes the modal toward that
 * execution's progress page. A name clash or an unknown source only makes a prebuilt error box
 * visible, and the handler returns without queuing anything.
 */
using System;
using System.Linq;
using System.Numerics;
using System.Web.UI.WebControls;
using Privobex.BuildMaster.Applications.ImportExport;
using Privobex.BuildMaster.Data;
using Privobex.BuildMaster.Web.WebApplication.Controls.Packages;
using Privobex.BuildMaster.Web.WebApplication.Pages.Executions;
using Privobex.BuildMaster.Web.WebApplication.Pages.SecureResources;
using Privobex.Diagnostics;
using Privobex.Security;
using Privobex.Serialization;
using Privobex.UPack;
using Privobex.Web;
using Privobex.Web.Controls;
using Privobex.Web.Controls.ButtonLinks;
using Privobex.Web.Controls.Layout;
using Privobex.Web.Controls.SimpleHtml;
using Privobex.Web.HttpArgs;
using Privobex.Web.PageFree;

namespace Privobex.BuildMaster.Web.WebApplication.Pages.Applications
{
    [CanonicalUrl("/restore-application")]
    [ModalPage(MinimumWidth = 650, MinimumHeight = 400)]
    [PageTitle("Restore Application from Backup")]
    [SecuredTaskRequired(BuildMasterSecuredTask.ApplicationImport)]
    internal sealed class RestoreApplicationPage : BuildMasterSimplePage
    {
        /// <summary>
        /// The optional id becomes the PackageSourceId query argument, which is bound to the
        /// property of the same name and used to preselect the source picker.
        /// </summary>
        public static string BuildUrl(int? packageSourceId = null)
        {
            return HttpArgumentProvider.BuildUrl<RestoreApplicationPage>(
                Arg("PackageSourceId", packageSourceId)
            );
        }

        /// <summary>
        /// Nullable because the argument is optional; when it is absent, the picker starts with no
        /// source set.
        /// </summary>
        [QueryStringArgument(IsOptional = true)]
        public int? PackageSourceId { get; set; }

        protected override void CreateChildControls()
        {
            // Only seeded from the query string; the click handler reads the picker's own
            // PackageSourceId, so a source the user changes on the form is the one used.
            var ddlPackageSource = new PackageSourcePicker
            {
                PackageSourceId = this.PackageSourceId
            };
            var txtPackageName = new PackageNamePicker(ddlPackageSource);
            // Takes both earlier pickers, so it depends on the chosen source and name.
            var txtPackageVersion = new PackageVersionPicker(ddlPackageSource, txtPackageName);
            // Values are the enum names, so they must parse back through Enum.TryParse when the
            // button is clicked.
            var ddlOverwriteMode = new SelectList(
                new SelectListItem("Default (do not overwrite)", OverwriteBehavior.DoNotOverwrite.ToString(), selected: true),
                new SelectListItem("Rename Restored Appplication", OverwriteBehavior.RenameRestored.ToString()),
                new SelectListItem("Merge Configuration", OverwriteBehavior.Merge.ToString())
            );
            // Checked by default; its state is copied into ImportHistory when the execution is
            // queued.
            var chkRestoreHistory = new SimpleCheckBox
            {
                Text = "Restore history",
                Checked = true
            };
            // The message text is built when the controls are created, so the name it shows is the
            // one known at that point, not necessarily the name selected when Restore is clicked.
            var ctlAppAlreadyExistsError = new InfoBox(InfoBoxType.Error, new P("The " + txtPackageName.PackageName + " application already exists and overwrite behavior is set to default."))
            {
                Visible = false
            };
            // Made visible only when the picker's id matches none of the sources returned by
            // SDK.GetPackageSources.
            var ctlMissingSourceError = new InfoBox(InfoBoxType.Error, new P("A valid package source must be selected."))
            {
                Visible = false
            };

            // Both error boxes sit above the form and start hidden, so whichever one the handler
            // reveals shows at the top on the postback.
            this.MainContent.Add(
                ctlAppAlreadyExistsError,
                ctlMissingSourceError,
                new Div(
                    new SlimFormField(
                        "Package source:",
                        new Div(ddlPackageSource) { Style = "width: 80%; display: inline-block;" },
                        " ",
                        new A(ListSecureResourcesPage.BuildUrl(), "create...") { Target = "_top" }
                    ) { Class = "source" },
                    new SlimFormField("Name:", txtPackageName),
                    new SlimFormField("Version:", txtPackageVersion),
                    new SlimFormField("History:", chkRestoreHistory),
                    new SlimFormField("Overwrite behavior:", ddlOverwriteMode),
                    new ActionButtonContainer(
                        new PostBackButtonLink()
                        {
                            InnerText = "Restore",
                            ClickAsync = async delegate
                            {
                                OverwriteBehavior overwrite;
                                // If parsing fails, overwrite is left at the enum default.
                                Enum.TryParse(ddlOverwriteMode.SelectedValue, out overwrite);
                                // With the default mode, stop before queuing anything when an
                                // application with the package's name already exists. The other
                                // modes leave the name clash to the import.
                                if ((overwrite == OverwriteBehavior.DoNotOverwrite) && (ApplicationCache.GetApplication(txtPackageName.PackageName) != null))
                                {
                                    ctlAppAlreadyExistsError.Visible = true;
                                    // Returning here happens before the database context exists,
                                    // so there is nothing to dispose.
                                    return;
                                }
                                // Created before the try so that the finally block covers both the
                                // early return for a missing source and the queuing call.
                                var db = new DB.Context();

                                try
                                {
                                    // Resolves the picked source among the configured ones; if
                                    // none matches, an error is shown and nothing is queued.
                                    var source = SDK.GetPackageSources().FirstOrDefault(s => s.ResourceInfo.Id == ddlPackageSource.PackageSourceId);
                                    if (source == null)
                                    {
                                        ctlMissingSourceError.Visible = true;
                                        // Nothing has been queued yet, and the finally block still
                                        // disposes the context.
                                        return;
                                    }

                                    // CreateMissingEnvironments is always true here and has no
                                    // form control. ImportHistory and OverwriteBehavior come from
                                    // the checkbox and the parsed drop-down.
                                    var executionData = new ImportApplicationExecution
                                    {
                                        PackageSourceId = source.ResourceInfo.Id,
                                        PackageName = txtPackageName.PackageName,
                                        PackageVersion = txtPackageVersion.PackageVersion,
                                        OverwriteBehavior = overwrite,
                                        CreateMissingEnvironments = true,
                                        ImportHistory = chkRestoreHistory.Checked
                                    };

                                    // The execution is created under the name "Restore
                                    // Application" and carries its settings as the serialized XML.
                                    var executionId = await db.Executions_CreateManualExecutionAsync("Restore Application", Persistence.SerializeToPersistedObjectXml(executionData));
                                    // The execution's id is placed in the progress page's URL, and
                                    // the modal closes to that page.
                                    this.CloseModalWindow(ExecutionInProgressPage.BuildUrl(executionId.Value));
                                }
                                finally
                                {
                                    // The context is disposed even when queuing the execution
                                    // throws.
                                    db?.Dispose();
                                }
                            }
                        },
                        new CloseModalButtonLink()
                    )
                )
            );
        }
    }
}
