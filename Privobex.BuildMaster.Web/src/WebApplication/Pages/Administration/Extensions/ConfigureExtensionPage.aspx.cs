/*
 * Renders the admin page for one installed extension, chosen by the ExtensionName query argument.
 * The first table lists the extension's stored configuration profiles, with encrypted values
 * masked and non-overridden values shown as "(default)". It adds a create link when the
 * extension's assembly declares a configurer type. A second table groups the extension's
 * components by base type. An optional update warning and a delete button follow. Every member
 * that derives the configurer type reads through the shared lazy lookup of the extension.
 */
using System;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Reflection;
using Privobex.BuildMaster.Data;
using Privobex.BuildMaster.Extensibility;
using Privobex.BuildMaster.Extensibility.Configurers.Extension;
using Privobex.BuildMaster.Web.Controls;
using Privobex.BuildMaster.Web.Security;
using Privobex.BuildMaster.Web.WebApplication.Controls;
using Privobex.Documentation;
using Privobex.Extensibility;
using Privobex.Serialization;
using Privobex.Web.Controls;
using Privobex.Web.Controls.ButtonLinks;
using Privobex.Web.Controls.Layout;
using Privobex.Web.Controls.SimpleHtml;
using Privobex.Web.HttpArgs;
using Privobex.Web.PageFree;

using ActionButtonContainer = Privobex.Web.Controls.Layout.ActionButtonContainer;
using InfoBox = Privobex.Web.Controls.InfoBox;
using StyledTable = Privobex.Web.Controls.StyledTable;
using InstallExtensionsPage = Privobex.Common.WebApplication.Pages.Administration.Extensions.InstallExtensionsPage;
namespace Privobex.BuildMaster.Web.WebApplication.Pages.Administration.Extensions
{
    [Tag("extensibility")]
    [CanonicalUrl("/administration/extensions/configure")]
    [SecuredTaskRequired(Privobex.BuildMaster.Web.Security.SecuredTask.ConfigureSystem)]
    internal sealed class ConfigureExtensionPage : BuildMasterPage
    {
        /// <summary>
        /// Holds the matched extension once it is computed; its value is null when no installed
        /// extension's name matches.
        /// </summary>
        private Lazy<PrivobexExtension> getExtension;

        public ConfigureExtensionPage()
        {
            // The factory reads ExtensionName only when Extension is first accessed, so the query
            // value must already be bound by then. The match ignores case, and the first match
            // wins if two names differ only by case.
            this.getExtension = new Lazy<PrivobexExtension>(
                () => ExtensionsManager.GetExtensions().FirstOrDefault(ext => ext.Name.Equals(this.ExtensionName, StringComparison.OrdinalIgnoreCase))
            );
        }

        /// <summary>
        /// The argument names match the ExtensionName and UpdatesAvailable properties below, which
        /// carry the query arguments.
        /// </summary>
        public static string BuildUrl(string extensionName, bool? updatesAvailable)
        {
            return HttpArgumentProvider.BuildUrl<ConfigureExtensionPage>(PrivobexPageBase.Arg("ExtensionName", extensionName), PrivobexPageBase.Arg("UpdatesAvailable", updatesAvailable));
        }

        [QueryStringArgument]
        public string ExtensionName { get; set; }
        [YNQueryStringArgument(IsOptional = true)]
        public bool? UpdatesAvailable { get; set; }

        private PrivobexExtension Extension => this.getExtension.Value;
        /// <summary>
        /// Dereferences Extension directly, so it throws when no extension matched.
        /// </summary>
        private string ExtensionPath => Path.GetFileName(this.Extension.Path);
        private bool HasConfigurer => this.ConfigurerType != null;
        /// <summary>
        /// Re-reads the assembly attribute on every access. It yields null when there is no
        /// extension or when its assembly has no ExtensionConfigurerAttribute.
        /// </summary>
        private Type ConfigurerType
        {
            get
            {
                if (this.Extension == null)
                    return null;

                var extInfo = this.Extension.Assembly.GetCustomAttribute<ExtensionConfigurerAttribute>();
                if (extInfo == null)
                    return null;

                return extInfo.ExtensionConfigurerType;
            }
        }
        /// <summary>
        /// Builds the key used to look up stored profiles and to build delete links: the full type
        /// name, a comma, then the simple assembly name, with no version or culture. For example,
        /// type A.B.Cfg in assembly A.B gives "A.B.Cfg,A.B".
        /// </summary>
        private string ConfigurerTypeAndAssembly
        {
            get 
            {
                var configurerType = this.ConfigurerType;
                if (configurerType == null)
                    return null;

                return $"{configurerType.FullName},{configurerType.Assembly.GetName().Name}";
            }
        }

        protected override void CreateChildControls()
        {
            this.Title = this.ExtensionName + " Extension Configuration";

            var neededProfilesTable = new Privobex.BuildMaster.Web.Controls.StyledTable();
            neededProfilesTable
                .AddHeaderRow()
                .AddHeaderCell("Profile Name")
                .AddHeaderCell("Profile Properties")
                .ColSpanLastCell(2);

            // The null test on the key in the next line decides whether these rows are listed.
            var configProfiles = DB.ExtensionConfiguration_GetConfigurations(this.ConfigurerTypeAndAssembly);
            if (this.ConfigurerTypeAndAssembly != null && configProfiles.Any())
            {
                foreach (var profile in configProfiles)
                {
                    // Each stored XML blob is turned back into a configurer object. The cast
                    // throws if the stored type does not derive from ExtensionConfigurerBase.
                    var config = (ExtensionConfigurerBase)Persistence.DeserializeFromPersistedObjectXml(profile.Extension_Configuration);
                    // Names of properties explicitly set in this profile; any property not in this
                    // set prints "(default)" instead of its value.
                    var overrides = config.GetOverriddenProperties().ToHashSet();
                    // Encrypted properties show XXXXX even when overridden. For example, Url
                    // overridden to x, Token encrypted and overridden, and Timeout not overridden
                    // join to "Url=x; Token=XXXXX; Timeout=(default)".
                    var properties = Persistence.GetPersistentProperties(config.GetType(), false)
                        .Select(p => new { p, encrypted = p.GetCustomAttribute<PersistentAttribute>().Encrypted })
                        .Select(a => new { a, value = a.encrypted ? "XXXXX" : a.p.GetValue(config, null) })
                        .Select(a => a.a.p.Name + "=" + (overrides.Contains(a.a.p.Name) ? a.value : "(default)"));
                    var propertiesDescription = string.Join("; ", properties);

                    // A Default_Indicator of "Y" marks the default profile. The edit link takes
                    // the configurer Type, while the delete link takes the type-and-assembly
                    // string.
                    neededProfilesTable.AddRow()
                        .AddCell(profile.Profile_Name + (profile.Default_Indicator.Equals("Y") ? " (default)" : string.Empty))
                        .AddCell(propertiesDescription)
                        .AddCell(
                            new ActionButtonContainer(
                                new SmallEditButton { Href = EditConfigurationProfilePage.BuildUrl(this.ConfigurerType, profile.ExtensionConfiguration_Id), ModalWidth = 720 },
                                new SmallDeleteButton { Href = DeleteConfigurationProfilePage.BuildUrl(this.ConfigurerTypeAndAssembly, profile.ExtensionConfiguration_Id) }
                            )
                        );
                }
            }
            else if (this.HasConfigurer)
            {
                // A configurer exists but no profiles were found, so a single full-width message
                // replaces the profile rows.
                neededProfilesTable.AddRow()
                    .AddCell("This extension can be configured with custom settings, but has no configuration profiles associated with it.")
                    .ColSpanLastCell(3);
            }
            else
            {
                // No configurer type is declared, so there is nothing to configure.
                neededProfilesTable.AddRow()
                    .AddCell("This extension requires no additional configuration.")
                    .ColSpanLastCell(3);
            }

            // The create link is appended whenever a configurer exists, including below existing
            // profile rows.
            if (this.HasConfigurer)
            {
                neededProfilesTable.AddRow()
                    .AddCell(
                        new OpenModalButtonLink
                        {
                            InnerText = "Create Configuration Profile",
                            Href = EditConfigurationProfilePage.BuildUrl(this.ConfigurerType),
                            ModalWidth = 720
                        }
                    )
                    .ColSpanLastCell(3);
            }

            // Wrapping the extension in a one-item array and filtering nulls means a missing
            // extension yields no groups instead of an exception. Components are grouped by base
            // type, keeping only name and description.
            var groupTypes = new[] { this.Extension }.Where(e => e != null).SelectMany(e => e.AllComponents).GroupBy(c => c.ComponentBaseType, c => new { Name = c.Name, Description = c.Description });

            // A trailing "Base" is stripped from the group label, so OperationBase becomes
            // "Operation". Components with empty names are dropped and the rest are sorted by
            // name, and groups are ordered by their trimmed label.
            var table = from t in groupTypes
                        let type = new
                        {
                            Name = t.Key.Name.EndsWith("Base") ? t.Key.Name.Substring(0, t.Key.Name.Length - "Base".Length) : t.Key.Name,
                            // ReSharper disable once PossibleMultipleEnumeration
                            Components = t.Where(c => !String.IsNullOrEmpty(c.Name)).OrderBy(c => c.Name).ToList()
                        }
                        orderby type.Name
                        select type;

            var componentsTable = new StyledTable(
                new StyledTableHeaderRow(
                    new StyledTableHeaderCell("Components in this Extension") { ColumnSpan = 3 }
                )
            );

            // Groups left empty by the name filter are skipped. The first row's label cell spans
            // every row of the group, so Components[0] is always present here.
            foreach (var type in table.Where(t => t.Components.Any()))
            {
                componentsTable.Rows.Add(
                    new StyledTableRow(
                        // ReSharper disable once CoVariantArrayConversion
                        new StyledTableCell(
                            new ElementAttribute("rowspan", type.Components.Count),
                            type.Name
                        ),
                        type.Components[0].Name,
                        type.Components[0].Description ?? string.Empty
                    )
                );

                // Later rows carry only two cells because the label cell above already covers the
                // first column.
                foreach (var c in type.Components.Skip(1))
                {
                    componentsTable.Rows.Add(
                        new StyledTableRow(
                            c.Name,
                            c.Description ?? string.Empty
                        )
                    );
                }
            }

            // Only the header row exists when no group produced rows, so Count == 1 means nothing
            // was listed and "None" is shown. Otherwise a blank full-width row closes the table.
            componentsTable.Rows.Add(
                new StyledTableRow(
                    new StyledTableCell(componentsTable.Rows.Count == 1 ? "None" : string.Empty)
                    {
                        ColumnSpan = 3
                    }
                )
            );

            // The update warning shows only when UpdatesAvailable is true; a missing argument
            // counts as false.
            this.MainContent.Add(
                new BreadcrumbBanner
                {
                    {"Admin",AdministrationOverviewPage.BuildUrl()},
                    {"Extensions Overview",ExtensionsOverviewPage.BuildUrl()},
                    this.Title
                },
                new ContentContainer(
                    // ReSharper disable once CoVariantArrayConversion
                    neededProfilesTable,
                    new InfoBox
                    {
                        Visible = this.UpdatesAvailable ?? false,
                        BoxType=InfoBoxType.Warning,
                        Controls = 
                        {
                            new P("There is a newer version of this extension available from the Extension Gallery."),
                            new ActionButtonContainer(
                                new OpenModalButtonLink
                                {
                                    InnerText = "Update Extension",
                                    Href = InstallExtensionsPage.BuildUrl(this.ExtensionName)
                                }
                            )
                        }
                    },
                    // ReSharper disable once CoVariantArrayConversion
                    componentsTable,
                    new ActionButtonContainer(
                        new OpenModalButtonLink
                        {
                            Class="button solid red",
                            InnerText="Delete Extension",
                            Href=DeleteExtensionPage.BuildUrl(this.ExtensionName)
                        }
                    )
                )
            );
        }
    }
}
