/*
 * Builds a modal page that exports one application as a template or sample package to the
 * templates package source. The compatibility table maps each template format version to the
 * lowest BuildMaster version that reads it. The first enumerated entry is treated as current and
 * drives the default dropdown choice and the version key. When the page is built, form defaults
 * are taken from the cached application and its configuration. On submit the handler picks the
 * next free patch number in the feed for the chosen major.minor and queues an "Export Application"
 * execution carrying the settings. It then closes the modal, sending the user to that execution's
 * progress page, or shows the error message in place.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Numerics;
using System.Reflection;
using System.Text.RegularExpressions;
using System.Web.UI.WebControls;
using Privobex.Agents;
using Privobex.BuildMaster.Applications;
using Privobex.BuildMaster.Applications.ImportExport;
using Privobex.BuildMaster.Data;
using Privobex.BuildMaster.Extensibility.Agents;
using Privobex.BuildMaster.Packages;
using Privobex.BuildMaster.Web.Controls;
using Privobex.BuildMaster.Web.Security;
using Privobex.BuildMaster.Web.WebApplication.Pages.Executions;
using Privobex.Diagnostics;
using Privobex.Security;
using Privobex.UPack;
using Privobex.Web;
using Privobex.Web.Controls;
using Privobex.Web.Controls.ButtonLinks;
using Privobex.Web.Controls.Layout;
using Privobex.Web.Controls.SimpleHtml;
using Privobex.Web.HttpArgs;
using Privobex.Web.PageFree;
using ActionButtonContainer = Privobex.Web.Controls.Layout.ActionButtonContainer;
using InfoBox = Privobex.Web.Controls.InfoBox;
using ValidatingTextBox = Privobex.Web.Controls.ValidatingTextBox;

namespace Privobex.BuildMaster.Web.WebApplication.Pages.Applications
{
    [CanonicalUrl("/export-template")]
    [ModalPage(MinimumWidth = 650, MinimumHeight = 400)]
    [PageTitle("Export Application Template")]
    [SecuredTaskRequired(BuildMasterSecuredTask.ApplicationImport)]
    internal sealed class ExportTemplatePage : BuildMasterSimplePage, ISecuredByApplication
    {
        #region Compatability Level

        /// <summary>
        /// Keys are template format versions and values are the oldest BuildMaster version that
        /// supports each. The first enumerated entry is taken as the current format by the fields
        /// and dropdown below.
        /// </summary>
        private static Dictionary<string, string> MinComatBuildMasterVersions = new Dictionary<string, string>
        {
            {"1.5", "6.2.0"},
            {"1.4", "6.1.19"},
            {"1.3", "6.1.18"},
            {"1.2", "6.1.15"},
            {"1.1", "6.1.1"},
        };

        /// <summary>
        /// With the first key "1.5" this gives Major 1 and Minor 5, and ToString(2) gives back
        /// "1.5", which matches the dictionary key and the dropdown values.
        /// </summary>
        private static Version AppTemplatCompatVersion = new Version(MinComatBuildMasterVersions.First().Key);
        public static int AppTemplatCompatVersionMaj = AppTemplatCompatVersion.Major;
        public static int AppTemplatCompatVersionMin = AppTemplatCompatVersion.Minor;

        private static IEnumerable<SelectListItem> BuildApplicationTemplateCompatabilityLevels()
        {
            // ToString(3) keeps major.minor.build, e.g. "6.2.3", so it can be compared with the
            // three-part values in the table.
            var curBmVer = typeof(ExportTemplatePage).Assembly.GetName().Version.ToString(3);
            var minBmVer = MinComatBuildMasterVersions[AppTemplatCompatVersion.ToString(2)];
            // If the running version equals the current format's minimum, e.g. both "6.2.0", one
            // version is shown; otherwise a range such as "6.2.0 to 6.2.3".
            var curRange = curBmVer == minBmVer
                ? minBmVer
                : minBmVer + " to " + curBmVer; 

            // The index picks the label. Index 0 gives "Current (1.5): BuildMaster 6.2.0 to 6.2.3"
            // and later entries give e.g. "Previous (1.4): BuildMaster 6.1.19 to 6.2.3". Each
            // item's value is the format key.
            return MinComatBuildMasterVersions.Select((kvp, i) =>
            {
                if (i == 0)
                {
                    return new SelectListItem($"Current ({kvp.Key}): BuildMaster {curRange}", kvp.Key);
                }
                else
                {
                    return new SelectListItem($"Previous ({kvp.Key}): BuildMaster {kvp.Value} to {curBmVer}", kvp.Key);
                }
            });
        }

        #endregion

        [IdQueryStringArgument]
        public ApplicationId ApplicationId { get; set; }

        [QueryStringArgument(IsOptional = true)]
        public bool ShowAdvanced { get; set; }

        /// <summary>
        /// The application ID is exposed as a nullable int so the security check can scope the
        /// ApplicationImport task to this application.
        /// </summary>
        int? ISecuredByApplication.ApplicationId => (int?)this.ApplicationId;

        public static string BuildUrl(ApplicationId applicationId, bool showAdvanced = false)
        {
            return HttpArgumentProvider.BuildUrl<ExportTemplatePage>(
                Arg("ApplicationId", applicationId),
                Arg("ShowAdvanced", showAdvanced)
            );
        }

        protected override void CreateChildControls()
        {
            var app = ApplicationCache.GetApplication(ApplicationId);
            var config = ApplicationConfiguration.TryCreate(app);
            // The set ignores case, so imported tags that differ only in case from "template" or
            // each other collapse into one entry.
            var defaultTags = new HashSet<string>(StringComparer.OrdinalIgnoreCase) { "template" };
            if (config?.ImportedPackageTags != null)
            {
                foreach (var tag in config.ImportedPackageTags)
                {
                    // Imported tags "privobex" and "featured" are dropped from the defaults, in
                    // any letter case.
                    if (!tag.Equals("privobex", StringComparison.OrdinalIgnoreCase) && !tag.Equals("featured", StringComparison.OrdinalIgnoreCase))
                    {
                        defaultTags.Add(tag);
                    }
                }
            }

            // Any character other than ASCII letters, digits, underscore, hyphen or dot becomes an
            // underscore, so "My App!" gives "My_App_".
            var sanitizedApplicationName = Regex.Replace(app.Application_Name, @"[^a-zA-Z0-9_\-.]", "_");

            // In advanced mode, the imported package name is used when the configuration exists
            // and has one. Otherwise the sanitized application name is used.
            var txtPackageName = new SimpleInput
            {
                DefaultText = this.ShowAdvanced ? config?.ImportedPackageName ?? sanitizedApplicationName : sanitizedApplicationName
            };
            var txtPackageTitle = new SimpleInput { DefaultText = app.Application_Name };
            var txtDescription = new ValidatingTextBox { DefaultText = app.Application_Description, TextMode = TextBoxMode.MultiLine };
            var ctlUpload = new SimpleFileUpload();
            var txtTags = new TagTextBox(defaultTags, defaultTags) { AllowTagCreation = true };

            // The dropdown starts on the current format key, e.g. "1.5".
            var ddlPackageVersion = new SelectList(BuildApplicationTemplateCompatabilityLevels())
            {
                SelectedValue = AppTemplatCompatVersion.ToString(2)
            };


            var chkSample = new SimpleCheckBox
            {
                Text = "Export as Sample Application (include history, etc.)"
            };

            // The box stays hidden until the export handler catches an exception and adds its
            // message.
            var ctlError = new InfoBox("There was an error exporting the template: ")
            {
                BoxType = InfoBoxType.Error,
                Visible = false
            };

            // ShowAdvanced swaps the two info boxes and reveals compatibility, package name, tags
            // and the sample option. Title, description and icon are shown in both modes.
            this.MainContent.Add(
                ctlError,
                new Div(
                    new InfoBox(
                        InfoBoxType.Warning,
                        "These settings are primarily used by Privobex, to create templates and sample applications for the Create New Application page."
                    ) { Visible = this.ShowAdvanced },
                    new InfoBox(
                        InfoBoxType.Information,
                        new A("https://docs.privobex.com/docs/buildmaster/administration/applications/application-templates?utm_source=buildmaster&utm_medium=product&utm_campaign=buildmaster6", "Application Templates"){ Target = "_blank" },
                        " are exported application that will appear on the Create New Application page. Note that you'll need to the ",
                        new A(Pages.SecureResources.ListSecureResourcesPage.BuildUrl(), "Templates package source"){ Target = "_top" },
                        " to something that thi instance of BuildMaster has write-access to."
                    ) { Visible = !this.ShowAdvanced },
                    new SlimFormField("Compatibility:", ddlPackageVersion)
                    {
                        HelpText = "Current is recommended unless you're building for older versions of BuildMaster. Newer template versions will not show up in older instances of BuildMaster.",
                        Visible = this.ShowAdvanced
                    },
                    new SlimFormField("Package name:", txtPackageName) { Visible = ShowAdvanced },
                    new SlimFormField("Package tags:", txtTags)
                    {
                        HelpText = "[template] and [sample] will automatically be added; these have minimal use outside of that",
                        Visible = this.ShowAdvanced
                    },
                    new SlimFormField("Title:", txtPackageTitle),
                    new SlimFormField("Description:", txtDescription),
                    new SlimFormField("Icon:", ctlUpload),
                    new SlimFormField("Options:", chkSample){ Visible = this.ShowAdvanced },
                    new ActionButtonContainer(
                        new LeftAlignedButtonContainer(new ButtonLink(BuildUrl(this.ApplicationId, showAdvanced: true), "Advanced...") { Class = "button", Visible = !this.ShowAdvanced }),
                        new PostBackButtonLink
                        {
                            InnerText = "Export Template",
                            ClickAsync = async delegate
                            {
                                try
                                {
                                    var client = await ProGetClient.TryCreateTemplatesSourceAsync();

                                    var packageName = AH.CoalesceString(txtPackageName.Value?.Trim(), txtPackageName.DefaultText.Trim());

                                    byte[] icon = null;
                                    string iconExtension = null;
                                    // The null-conditional comparison is false when no file was
                                    // uploaded, so icon and extension stay null unless a non-empty
                                    // file arrives.
                                    if (ctlUpload.UploadedFile?.Length > 0L)
                                    {
                                        // The stream capacity is preset to the upload length,
                                        // which is cast to int.
                                        using (var file = new System.IO.MemoryStream((int)ctlUpload.UploadedFile.Length))
                                        {
                                            await ctlUpload.UploadedFile.CopyToAsync(file);

                                            icon = file.ToArray();
                                            // Takes the text after the last dot, lower-cased, so
                                            // "Logo.PNG" gives "png". A name with no dot gives
                                            // LastIndexOf -1, so the whole name is used.
                                            iconExtension = ctlUpload.FileName.Substring(ctlUpload.FileName.LastIndexOf('.') + 1).ToLowerInvariant().Trim();
                                        }
                                    }

                                    BigInteger nextPatch;
                                    // Only stable versions whose major.minor equals the chosen
                                    // level are kept, and the highest patch wins. With no match
                                    // FirstOrDefault is null and the patch falls back to -1.
                                    nextPatch = (await client.UpackFeed.ListPackageVersionsAsync(new UniversalPackageId(packageName), includePreReleases: false))
                                        .Where(ver => $"{ver.Version.Major}.{ver.Version.Minor}" == ddlPackageVersion.SelectedValue)
                                        .OrderByDescending(ver => ver.Version.Patch)
                                        .Select(ver => ver.Version)
                                        .FirstOrDefault()?.Patch ?? -1;
                                    // Existing 1.5.0 and 1.5.2 give patch 3 and version "1.5.3".
                                    // An empty feed for that level gives -1 + 1 = 0 and version
                                    // "1.5.0".
                                    nextPatch++;
                                    var pkgVer = UniversalPackageVersion.Parse($"{ddlPackageVersion.SelectedValue}.{nextPatch}");
                                 

                                    // User-selected tags are kept, then exactly one of "sample" or
                                    // "template" is added depending on the checkbox. The
                                    // case-insensitive set keeps either from appearing twice.
                                    var tags = new HashSet<string>(txtTags.SelectedTags, StringComparer.OrdinalIgnoreCase);
                                    if (chkSample.Checked)
                                        tags.Add("sample");
                                    else
                                        tags.Add("template");

                                    // The sample checkbox flips two flags together. Checked
                                    // exports with history and ExportAsTemplate false; unchecked
                                    // exports a template without history.
                                    var executionData = new ExportApplicationExecution
                                    {
                                        ExportAsTemplate = !chkSample.Checked,
                                        ApplicationIds = new[] { app.Application_Id },
                                        PackageName = packageName,
                                        PackageTitle = AH.CoalesceString(txtPackageTitle.Value.Trim(), txtPackageTitle.DefaultText),
                                        PackageTags = tags.ToArray(),
                                        PackageVersion = pkgVer.ToString(),
                                        TemplateDescription = AH.NullIf(txtDescription.Text, string.Empty),
                                        Icon = icon,
                                        IconExtension = iconExtension,
                                        PackageSourceId = client.PackageSourceData.ResourceInfo.Id,
                                        IncludeHistory = chkSample.Checked,
                                        TemplateVersion = Version.Parse(ddlPackageVersion.SelectedValue)
                                    };

                                    // The settings are serialized to persisted-object XML and
                                    // submitted as a manual execution named "Export Application".
                                    // Its ID then builds the progress page URL that the modal
                                    // closes to.
                                    var executionId = await new DB.Context(false).Executions_CreateManualExecutionAsync("Export Application", Privobex.Serialization.Persistence.SerializeToPersistedObjectXml(executionData));
                                    this.CloseModalWindow(ExecutionInProgressPage.BuildUrl(executionId.Value));
                                }
                                catch (Exception ex)
                                {
                                    // Each failed attempt appends another paragraph, so repeated
                                    // failures list all messages under the same heading.
                                    ctlError.Controls.Add(new P(ex.Message));
                                    ctlError.Visible = true;
                                }
                            }
                        },
                        new Privobex.Web.Controls.ButtonLinks.CloseModalButtonLink()
                    )
                )
            );
        }
    }
}
