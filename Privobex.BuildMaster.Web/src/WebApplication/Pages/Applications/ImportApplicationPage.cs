/*
 * Renders a modal form for importing an application from one of three origins: a configured
 * package source, a feed URL with optional credentials, or a file. The "Import from" dropdown's
 * value ("source", "feed" or "disk") doubles as a CSS class, so a client-side script shows only
 * the matching input groups. The server-side validators check the same selected value to decide
 * which fields are required. On submit, the button handler resolves a feed URL and credential name
 * from the chosen origin and fills an ImportApplicationExecution. It serializes that to
 * persisted-object XML, queues it as a manual execution, and closes the modal toward that
 * execution's progress page.
 */
using System;
using System.Linq;
using Privobex.BuildMaster.Applications.ImportExport;
using Privobex.BuildMaster.Data;
using Privobex.BuildMaster.Web.WebApplication.Pages.Executions;
using Privobex.BuildMaster.Web.WebApplication.Controls.Packages;
using Privobex.BuildMaster.Web.WebApplication.Pages.SecureResources;
using Privobex.Extensibility.Credentials;
using Privobex.Security;
using Privobex.Serialization;
using Privobex.Web;
using Privobex.Web.Controls;
using Privobex.Web.Controls.ButtonLinks;
using Privobex.Web.Controls.Layout;
using Privobex.Web.HttpArgs;
using Privobex.Web.PageFree;
using SimpleHtml = Privobex.Web.Controls.SimpleHtml;

namespace Privobex.BuildMaster.Web.WebApplication.Pages.Applications
{
    [PageTitle("Import Application Version")]
    [CanonicalUrl("/import-application")]
    [ModalPage(MinimumWidth = 650, MinimumHeight = 400)]
    [SecuredTaskRequired(Privobex.Security.BuildMasterSecuredTask.AdministerApplication)]
    internal sealed class ImportApplicationPage : BuildMasterSimplePage
    {
        [QueryStringArgument(IsOptional = true)]
        public int? PackageSourceId { get; set; }
        [QueryStringArgument(IsOptional = true)]
        public string PackageSourceName { get; set; }

        [QueryStringArgument(IsOptional = true)]
        public string TemplateName { get; set; }
        [QueryStringArgument(IsOptional = true)]
        public string PackageName { get; set; }
        [QueryStringArgument(IsOptional = true)]
        public string PackageVersion { get; set; }

        /// <summary>
        /// Only the package source id goes into the generated URL; the other optional query
        /// arguments stay unset, so the application name starts empty.
        /// </summary>
        public static string BuildUrl(int? packageSourceId = null)
        {
            return HttpArgumentProvider.BuildUrl<ImportApplicationPage>(Arg("PackageSourceId", packageSourceId));
        }

        protected override void CreateChildControls()
        {
            // Each item value must equal a Class on one of the Divs below, because the doc-ready
            // script shows elements by '.' + value; changing a value without its class leaves that
            // group hidden.
            var ddlImportFrom = new SelectList(
                    new SelectListItem("Import from package source...", "source"),
                    new SelectListItem("Import from feed...", "feed"),
                    new SelectListItem("Import from file...", "disk")
                )
            {
                ID = "import-from",
                IsIdRequired = true,
            };

            // ServerValidateIfNullOrEmpty makes the check run on an empty field, which is exactly
            // the case it rejects: "disk" selected with "" fails, while "feed" selected with ""
            // passes.
            var txtFileName = new SimpleInput
            {
                ServerValidateIfNullOrEmpty = true,
                ServerValidate = v => ddlImportFrom.SelectedValue == "disk" && string.IsNullOrWhiteSpace(v) ? new ValidationResults(false, "File name is required.") : (ValidationResults)true
            };

            var txtApplicationName = new SimpleInput
            {
                Value = TemplateName,
                DefaultText = "new application name",
            };

            var ddlPackageSource = new PackageSourcePicker(null, false)
            {
                PackageSourceId = PackageSourceId
            };

            var txtFeedUrl = new SimpleInput
            {
                ServerValidate = v => (ValidationResults)(v.StartsWith("http://", StringComparison.OrdinalIgnoreCase) || v.StartsWith("https://", StringComparison.OrdinalIgnoreCase))
            };

            // Suggestions keep only credentials whose names TryCreate can wrap as
            // PrivobexProductCredentials; the anonymous pair carries the original credential
            // through the filter so its name can be selected afterwards.
            var txtCredentials = new SimpleInput
            {
                IsIdRequired = true,
                AutoCompleteValues = Privobex.SDK.GetCredentials()
                    .Select(c => new { c, Wrapper = ResourceCredentials.TryCreate<PrivobexProductCredentials>(c.Name) })
                    .Where(a => a.Wrapper != null)
                    .Select(a => a.c.Name)
            };

            // This rule is the inverse of the file-name rule: a package name is required for
            // "source" and "feed" and optional for "disk".
            var txtPackageName = new PackageNamePicker(ddlPackageSource)
            {
                ServerValidateIfNullOrEmpty = true,
                ServerValidate = v => ddlImportFrom.SelectedValue != "disk" && string.IsNullOrWhiteSpace(v) ? new ValidationResults(false, "Package name is required.") : (ValidationResults)true
            };
            var txtPackageVersion = new PackageVersionPicker(ddlPackageSource, txtPackageName)
            {
                ServerValidateIfNullOrEmpty = true,
                ServerValidate = v => ddlImportFrom.SelectedValue != "disk" && string.IsNullOrWhiteSpace(v) ? new ValidationResults(false, "Package version is required.") : (ValidationResults)true
            };

            var chkCreateMissingEnvironments = new SimpleCheckBox { Text = "Create missing environments", Checked = true };
            var chkIncludeHistory = new SimpleCheckBox { Text = "Import history", Checked = true };

            // A Div whose Class lists several values, such as "source feed", is shown for each of
            // those selections, so the package name and version fields appear for both package
            // origins.
            this.MainContent.Add(
                new SlimFormField("Import from:", ddlImportFrom),
                new SimpleHtml.Div(new SlimFormField("Package source:", new SimpleHtml.Div(ddlPackageSource) { Style = "width: 80%; display: inline-block;" }, " ", new SimpleHtml.A(ListSecureResourcesPage.BuildUrl(), "create...") { Target = "_top" }))
                {
                    Class = "source"
                },
                new SimpleHtml.Div(
                    new SlimFormField("Feed URL:", txtFeedUrl),
                    new SlimFormField("Credentials:", txtCredentials)
                )
                {
                    Class = "feed"
                },
                new SimpleHtml.Div(
                    new SlimFormField("Package name:", txtPackageName),
                    new SlimFormField("Package version:", txtPackageVersion)
                )
                {
                    Class = "source feed"
                },
                new SimpleHtml.Div(new SlimFormField("File name:", txtFileName)) { Class = "disk" },
                new RenderJQueryDocReadyDelegator(w => w.Write(@"$('#import-from').change(function() { 
                        $('.feed,.disk,.source').hide();
                        var n = $(this).val();
                        $('.' + n).show();
                    }).change();")),
                new SlimFormField("Application name:", txtApplicationName),
                new SlimFormField(
                    "Options:",
                    new SimpleHtml.Div(chkCreateMissingEnvironments),
                    new SimpleHtml.Div(chkIncludeHistory)
                ),
                new ActionButtonContainer(
                    new PostBackButtonLink
                    {
                        InnerText = "Import Application Version",
                        ClickAsync = async () =>
                        {
                            // Nothing is queued when any server validator above fails.
                            if (!this.IsValid)
                                return;

                            // "source" and "feed" both take the package path. For "disk" the
                            // package name and version are set to null, and otherwise the file
                            // name is.
                            var fromFeed = ddlImportFrom.SelectedValue == "feed" || ddlImportFrom.SelectedValue == "source";
                            string credentials, feedUrl;

                            if (ddlImportFrom.SelectedValue == "source")
                            {
                                // First throws when no package source has the picker's id. The
                                // source's own feed URL and credential name are used, not the
                                // typed feed fields.
                                var source = SDK.GetPackageSources().First(s => s.ResourceInfo.Id == ddlPackageSource.PackageSourceId);
                                credentials = source.ResourceInfo.CredentialName;
                                feedUrl = source.FeedUrl;
                            }
                            else if (ddlImportFrom.SelectedValue == "feed")
                            {
                                // For a typed feed, both values are trimmed first.
                                credentials = AH.NullIf(txtCredentials.Value.Trim(), string.Empty);
                                feedUrl = AH.NullIf(txtFeedUrl.Value.Trim(), string.Empty);
                            }
                            else
                            {
                                // A file import passes neither a feed URL nor credentials.
                                credentials = null;
                                feedUrl = null;
                            }

                            var exec = new ImportApplicationExecution
                            {
                                FileName = !fromFeed ? txtFileName.Value.Trim() : null,
                                ApplicationName = AH.NullIf(txtApplicationName.Value.Trim(), string.Empty),
                                CreateMissingEnvironments = chkCreateMissingEnvironments.Checked,
                                ImportHistory = chkIncludeHistory.Checked,
                                PackageName = fromFeed ? AH.NullIf(txtPackageName.Value.Trim(), string.Empty) : null,
                                PackageVersion = fromFeed ? AH.NullIf(txtPackageVersion.Value.Trim(), string.Empty) : null,
                                ProGetCredentials = credentials,
                                UniversalFeedUrl = feedUrl
                            };

                            // The execution's settings travel only as the serialized XML stored
                            // with the manual execution named "Import Application"; the returned
                            // id is what the progress page URL is built from.
                            int? executionId = await new DB.Context(false).Executions_CreateManualExecutionAsync(
                                "Import Application",
                                exec.SerializeToPersistedObjectXml()
                            );

                            this.CloseModalWindow(ExecutionInProgressPage.BuildUrl(executionId.Value));
                        }
                    },
                    new CloseModalButtonLink()
                )
            );
        }
    }
}
