/*
 * Renders a modal form that lists application templates from the templates package source and, on
 * submit, queues a manual execution that applies the chosen template to the application named in
 * the query string. The page first asks for a ProGet client and shows only an error when none is
 * returned. Otherwise it builds a dropdown holding the newest compatible version of each template
 * package and, in advanced mode, one checkbox per persistent override property. The click handler
 * reads those controls, serializes an ApplyTemplateExecution, runs the executer, invalidates the
 * application's pipeline cache and redirects to the execution progress page.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Reflection;
using System.Threading.Tasks;
using System.Web.UI.WebControls;
using Privobex.BuildMaster.Applications;
using Privobex.BuildMaster.Applications.ImportExport;
using Privobex.BuildMaster.Data;
using static Privobex.BuildMaster.Data.DB;
using Privobex.BuildMaster.Packages;
using Privobex.BuildMaster.Pipelines;
using Privobex.BuildMaster.Web.Security;
using Privobex.BuildMaster.Web.WebApplication.Controls;
using Privobex.BuildMaster.Web.WebApplication.Pages.Executions;
using Privobex.BuildMaster.Web.WebApplication.Pages.SecureResources;
using Privobex.Diagnostics;
using Privobex.Security;
using Privobex.Serialization;
using static Privobex.Serialization.Persistence;
using Privobex.Web.Controls;
using Privobex.Web.Controls.ButtonLinks;
using Privobex.Web.Controls.Layout;
using Privobex.Web.Controls.SimpleHtml;
using Privobex.Web.HttpArgs;
using Privobex.Web.PageFree;

namespace Privobex.BuildMaster.Web.WebApplication.Pages.Applications
{
    [CanonicalUrl("/apply-template")]
    [PageTitle("Apply Application Template")]
    [ModalPage(MinimumWidth = 650, MinimumHeight = 400)]
    [SecuredTaskRequired(BuildMasterSecuredTask.ApplyAppTemplate)]
    internal sealed class ApplyTemplatePage : BuildMasterSimplePage, ISecuredByApplication
    {
        [IdQueryStringArgument]
        public ApplicationId ApplicationId { get; set; }
        [QueryStringArgument(IsOptional = true)]
        public int? PackageSourceId { get; set; }
        [QueryStringArgument(IsOptional = true)]
        public bool? ShowAdvanced { get; set; }

        int? ISecuredByApplication.ApplicationId => this.ApplicationId;

        /// <summary>
        /// Null packageSourceId or showAdvanced values are passed through unchanged; the page's own
        /// Advanced button calls this with showAdvanced true to reload itself with the override
        /// panel visible.
        /// </summary>
        public static string BuildUrl(ApplicationId applicationId, int? packageSourceId = null, bool? showAdvanced = null)
        {
            return HttpArgumentProvider.BuildUrl<ApplyTemplatePage>(
                Arg(nameof(ApplicationId), applicationId),
                Arg(nameof(PackageSourceId), packageSourceId),
                Arg(nameof(ShowAdvanced), showAdvanced)
            );
        }

        protected override async Task CreateChildControlsAsync()
        {
            var client = await ProGetClient.TryCreateTemplatesSourceAsync();
            // Without a templates source nothing can be listed or applied, so the page shows only
            // the error box and returns before building the form.
            if (client == null)
            {
                this.MainContent.Add(
                    InfoBox.Error(
                        new P(
                            "You don't have a ",
                            new A(ListSecureResourcesPage.BuildUrl(), "Templates package source"),
                            " configured. You won't be able to apply applications templates from Examplesoft's freely available template library, or use your own internal templates."
                        ),
                        new P("See our ", PrivobexDocsLink.ApplicationTemplates("Application Templates Documentation"), " to learn more about how reusable application templates.")
                    )
                );

                return;
            }


            // May be null; it is used only through the null-conditional below, to preselect the
            // template whose name matches ImportedPackageName.
            var config = ApplicationConfiguration.TryCreate(this.ApplicationId);

#pragma warning disable
            // Keeps packages tagged template in any case whose major version equals
            // AppTemplatCompatVersionMaj and whose minor version is at most
            // AppTemplatCompatVersionMin; because && binds tighter than ||, packages tagged
            // exactly sample pass at any version. Sorting by version before grouping leaves each
            // group newest first, so FirstOrDefault takes the latest: versions 1.2.0 and 1.1.0 of
            // one package yield 1.2.0. Groups are then ordered by full name.
            var templatePackages = (await client.UpackFeed.ListPackageVersionsAsync())
                .Select(p => new { packageVersion = p, tags = p.Tags.Split(';') })
                .Where(a => a.tags.Contains("template", StringComparer.OrdinalIgnoreCase) && a.packageVersion.Version.Major == ExportTemplatePage.AppTemplatCompatVersionMaj && a.packageVersion.Version.Minor <= ExportTemplatePage.AppTemplatCompatVersionMin || a.tags.Contains("sample"))
                .OrderByDescending(a => a.packageVersion.Version)
                .GroupBy(a => a.packageVersion.FullName, a => a.packageVersion)
                .OrderBy(packages => packages.Key)
                .Select(packages => packages.FirstOrDefault());
#pragma warning restore

            // Each option value joins name and version with a colon, and the click handler splits
            // the value on that colon to recover both parts.
            var ddlPackages = new Select(
                templatePackages.Select(
                    p => new Option 
                    { 
                        Value = $"{p.Name}:{p.Version}", 
                        InnerText = p.Title,
                        Selected = p.Name == config?.ImportedPackageName
                    }
                )
            );
            // The blank first option has an empty value, which the click handler treats as no
            // template chosen.
            ddlPackages.Items.Insert(0, new Option());

            var advancedPanel = new SlimFormField("Apply:")
            {
                Visible = this.ShowAdvanced ?? false
            };
            // Keyed by property name so the click handler can find each checkbox when it walks the
            // same property list again.
            var chkOverrides = new Dictionary<string, SimpleCheckBox>();

            // Only properties marked Persistent get a checkbox, labelled with DisplayName when
            // present and the property name otherwise; every box starts checked.
            foreach (var property in typeof(ApplyTemplateOverrides).GetProperties().Where(p => Attribute.IsDefined(p, typeof(PersistentAttribute))))
            {
                var readableName = property.GetCustomAttribute<DisplayNameAttribute>()?.DisplayName ?? property.Name;
                var chkOverride = new SimpleCheckBox { Text = readableName, Checked = true };
                chkOverrides.Add(property.Name, chkOverride);
                advancedPanel.Controls.Add(new Div(chkOverride));
            }

            this.MainContent.Add(
                InfoBox.Info(
                    "Applying an application to an existing application will create or update scripts, pipelines, and other settings in the application. ",
                    "See our ", PrivobexDocsLink.ApplicationTemplates("Application Templates Documentation"), " to learn more."
                ),
                new SlimFormField("Template:", ddlPackages),
                advancedPanel,
                new ActionButtonContainer(
                    new LeftAlignedButtonContainer(
                        new ButtonLink(BuildUrl(this.ApplicationId, this.PackageSourceId, true), "Advanced...") { Class = "button", Visible = !(this.ShowAdvanced ?? false) }
                    ),
                    new PostBackButtonLink
                    {
                        InnerText = "Apply Template",
                        ClickAsync = async delegate
                        {
                            // With nothing selected, no execution is created and the modal stays
                            // open.
                            if (string.IsNullOrWhiteSpace(ddlPackages.SelectedValue))
                                return;

                            var overrides = new ApplyTemplateOverrides();

                            // Outside advanced mode the checkboxes are hidden, so the overrides
                            // keep their default values.
                            if (this.ShowAdvanced ?? false)
                            {
                                // Uses the same Persistent-filtered property list as the panel, so
                                // every lookup in chkOverrides has a matching key.
                                foreach (var property in typeof(ApplyTemplateOverrides).GetProperties().Where(p => Attribute.IsDefined(p, typeof(PersistentAttribute))))
                                    property.SetValue(overrides, chkOverrides[property.Name].Checked);
                            }

                            var packageSource = client.PackageSourceData;

                            // Index 0 is the package name and index 1 the version, in the order
                            // they were joined into the option value.
                            var packageAndVersion = ddlPackages.SelectedValue.Split(':');
#pragma warning disable
                            // Overrides are stored only when IsDefault reports false; otherwise
                            // null is serialized.
                            var execution = new ApplyTemplateExecution
                            {
                                ApplicationId = this.ApplicationId.Id,
                                PackageSourceId = packageSource.ResourceInfo.Id,
                                PackageName = packageAndVersion[0],
                                PackageVersion = packageAndVersion[1],
                                Overrides = !overrides.IsDefault() ? overrides : null
                            };
#pragma warning restore
                            using (var db = new DB.Context())
                            {
                                // The execution configuration is saved as persisted-object XML,
                                // and the returned id is used below to open the progress page.
                                var executionId = await db.Executions_CreateManualExecutionAsync("Apply Application Template", Persistence.SerializeToPersistedObjectXml(execution));
                                ServiceUtil.RunExecuter();
                                // Cached pipelines for this application are dropped, because
                                // applying a template can create or update its pipelines.
                                PipelineCache.InvalidateApplication(this.ApplicationId);

                                this.CloseModalWindow(ExecutionInProgressPage.BuildUrl(executionId.Value));
                            }
                        }
                    },
                    new CloseModalButtonLink()
                )
            );
        }
    }
}
