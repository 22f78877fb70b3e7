/*
 * Lists the legacy configuration profiles stored for one extension under the extension's detail
 * tabs. GetLegacyProfileControl picks the extension's configurer component and reads its saved
 * profiles. It then builds a table with one row per profile, showing its properties plus edit and
 * delete buttons that open the edit and delete profile pages. Rows whose XML cannot be
 * deserialized still appear, with the error text and only a delete button, so broken profiles can
 * be removed. When the extension has no configurer, or has no profiles and there are no deployment
 * plans, the control is an empty string and only the tabs show.
 */
using System;
using System.Linq;
using Privobex.BuildMaster.Data;
using Privobex.BuildMaster.Data.Tables;
using Privobex.BuildMaster.Extensibility;
using Privobex.BuildMaster.Extensibility.Configurers.Extension;
using Privobex.BuildMaster.Extensibility.Configurers;
using Privobex.BuildMaster.Web.Controls;
using Privobex.Extensibility;
using Privobex.Security;
using Privobex.Serialization;
using Privobex.Web;
using Privobex.Web.Controls;
using Privobex.Web.Controls.ButtonLinks;
using Privobex.Web.Controls.Layout;
using Privobex.Web.Controls.SimpleHtml;
using Privobex.Web.HttpArgs;
using Privobex.Web.PageFree;
using Privobex.BuildMaster.Web.Controls.Extensions;
using System.Reflection;

using ActionButtonContainer = Privobex.Web.Controls.Layout.ActionButtonContainer;
using InfoBox = Privobex.Web.Controls.InfoBox;
using StyledTable = Privobex.BuildMaster.Web.Controls.StyledTable;
using Breadcrumb = Privobex.BuildMaster.Web.WebApplication.Controls.Breadcrumb;
namespace Privobex.BuildMaster.Web.WebApplication.Pages.Administration.Extensions
{
    [CanonicalUrl("/administration/extensions/configuration-profile")]
    [SecuredTaskRequired(BuildMasterSecuredTask.ManageAgentsAndExtensions)]
    internal sealed class ConfigurationProfilesOverviewPage : BuildMasterSimplePage
    {
        [QueryStringArgument]
        public string ExtensionName { get; set; }

        public static string BuildUrl(string extensionName)
        {
            return HttpArgumentProvider.BuildUrl<ConfigurationProfilesOverviewPage>(Arg("ExtensionName", extensionName));
        }

        protected override void CreateChildControls()
        {
            this.Title = this.ExtensionName + " Extension Profiles";

            // The name comes straight from the query string and is compared ignoring case, so
            // "Foo" and "foo" pick the same extension; an unknown name throws instead of rendering
            // an empty page.
            var ext = ExtensionsManager.GetExtensions().FirstOrDefault(e => string.Equals(e.Name, this.ExtensionName, StringComparison.OrdinalIgnoreCase));
            if (ext == null) throw new InvalidOperationException("Invalid extension name.");

            this.MainContent.Add(
                new Banner(
                    new BannerSection(
                        new Breadcrumb { { "Administration", AdministrationOverviewPage.BuildUrl() }, { "Extensions", ExtensionsOverviewPage.BuildUrl() } },
                        new H1(this.Title)
                    )
                ),
                new ContentContainer(
                    new ExtensionDetailsPage.ExtensionDetailsTabs(ext, ExtensionDetailsPage.ExtensionDetailsTabs.SelectedTab.LegacyConfigurationProfiles),
                    GetLegacyProfileControl(ext)
                )
            );
        }

        private object GetLegacyProfileControl(PrivobexExtension extension)
        {
            // Only a component whose base type is exactly ExtensionConfigurerBase counts; if there
            // are several, the first match is used.
            var configurer = extension.AllComponents.Where(c => c.ComponentBaseType == typeof(ExtensionConfigurerBase)).FirstOrDefault();
            if (configurer == null)
                return string.Empty;
            
            var configurations = DB.ExtensionConfiguration_GetConfigurations(configurer.ComponentTypeNameAndAssembly);
            var plans = DB.Plans_GetDeploymentPlans(true);

            // The table is skipped only when both are empty: with zero profiles but, say, one
            // application deployment plan, the sum is 1 and the table still renders with its "no
            // profiles" row and create button.
            if (!configurations.Any() && ((plans.ApplicationDeploymentPlans.Count + plans.DeploymentPlans.Count) == 0))
                return string.Empty;

            var table = new StyledTable().AddHeaderRow().AddHeaderCell("Name").AddHeaderCell("Properties").AddHeaderCell("");

            if (configurations.Any())
            {
                foreach (var cfgs in configurations)
                {
                    ExtensionConfigurerBase cfg;

                    try
                    {
                        // A failure here is caught per row, so one unreadable profile does not
                        // stop the rest of the table from rendering.
                        cfg = (ExtensionConfigurerBase)Persistence.DeserializeFromPersistedObjectXml(cfgs.Extension_Configuration);
                    }
                    catch (Exception ex)
                    {
                        table.AddRow().AddCell(cfgs.Profile_Name).AddCell(InfoBlock.Error("Configuration could not be deserialized: " + ex.Message)).AddCell(new ActionButtonContainer(new SmallDeleteButton { Href = DeleteConfigurationProfilePage.BuildUrl(configurer.ComponentTypeNameAndAssembly, cfgs.ExtensionConfiguration_Id) }));
                        continue;
                    }

                    // Each persistent property shows its value only if the configurer reports it
                    // as overridden; for example Path (overridden) and Timeout (not) give
                    // "Path=...; Timeout=(default)". An overridden encrypted property prints
                    // "XXXXX" instead of its value.
                    var overrides = cfg.GetOverriddenProperties().ToHashSet();
                    var propValues = from p in Persistence.GetPersistentProperties(cfg.GetType(), includePrivates: false)
                                     let ca = p.GetCustomAttribute<PersistentAttribute>()
                                     let encrypted = ca.Encrypted
                                     let val = encrypted ? "XXXXX" : p.GetValue(cfg, null)
                                     select p.Name + "=" + (overrides.Contains(p.Name) ? val : "(default)");

                    // A Default_Indicator of exactly "Y" appends " (default)" to the profile name;
                    // any other value leaves the name as is.
                    table.AddRow().AddCell(cfgs.Profile_Name + (cfgs.Default_Indicator.Equals("Y") ? " (default)" : "")).AddCell(string.Join("; ", propValues))
                        .AddCell(
                            new ActionButtonContainer(
                                new SmallEditButton { Href = EditConfigurationProfilePage.BuildUrl(configurer.ComponentType, cfgs.ExtensionConfiguration_Id), ModalWidth = 720 },
                                new SmallDeleteButton { Href = DeleteConfigurationProfilePage.BuildUrl(configurer.ComponentTypeNameAndAssembly, cfgs.ExtensionConfiguration_Id) }
                            )
                        );
                }
            }
            else
            {
                table.AddRow().AddCell("This extension can be configured with custom settings, but has no configuration profiles associated with it.").ColSpanLastCell(3);
            }
            
            // The create button is added whether or not profiles exist, and it spans all three
            // columns.
            table.AddRow().AddCell(new OpenModalButtonLink { InnerText ="Create Configuration Profile", Href = EditConfigurationProfilePage.BuildUrl(configurer.ComponentType), ModalWidth = 720 }).ColSpanLastCell(3);
            
            return new Div(InfoBox.Info(new P("Configuration Profiles are used only by Legacy Actions (in Legacy Plans) and Build Importers. Although these features will be supported indefinitely, they are deprecated in favor of newer features (e.g. Credentials and Variable Functions)."),
                new P("To perform the same functionality in OtterScript plans, simply set up a System Variable with the same name as a Variable Function exposed by the extension and use it as a property of an operation.")), table);
        }
    }
}
