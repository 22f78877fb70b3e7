/*
 * Builds an administration page listing every setting, ordered by scope and then property name,
 * and hands those models to a client-side Knockout entry point. The page also gets the overview
 * URL and the URLs of two AJAX callbacks. The client uses ChangeSetting to assign one setting's
 * value by name and Restart to begin shutting down the hosting application domain.
 */
using System;
using System.Linq;
using System.Web.Hosting;
using Privobex.BuildMaster.Agents;
using Privobex.BuildMaster.Configuration;
using Privobex.BuildMaster.Configuration.AllSettings;
using Privobex.BuildMaster.Web.Controls;
using Privobex.BuildMaster.Web.WebApplication.Controls;
using Privobex.Licensing;
using Privobex.Security;
using Privobex.Web;
using Privobex.Web.ClientResources;
using Privobex.Web.Controls;
using Privobex.Web.Handlers;
using Privobex.Web.HttpArgs;
using Privobex.Web.PageFree;

namespace Privobex.BuildMaster.Web.WebApplication.Pages.Administration
{
    [LicenseNotRequired]
    [PageTitle("Advanced Settings")]
    [SecuredTaskRequired(BuildMasterSecuredTask.AdminSettings)]
    [CanonicalUrl("/administration/all-settings")]
    internal sealed class AllSettingsPage : BuildMasterSimplePage
    {
        public static string BuildUrl() => HttpArgumentProvider.BuildUrl<AllSettingsPage>();
        /// <summary>
        /// Appends the setting name as a URL fragment, so BuildUrl("X") yields the page URL
        /// followed by "#X".
        /// </summary>
        public static string BuildUrl(string settingName) => BuildUrl() + "#" + settingName;

        protected override void CreateChildControls()
        {
            // Sorting by Scope first groups settings of the same scope together, and property name
            // orders them within each group; ToList runs the query once before the models are
            // serialized.
            var settings = AllSettings.GetAllSettings()
                .OrderBy(s => s.Scope)
                .ThenBy(s => s.Property.Name)
                .Select(s => s.ToModel())
                .ToList();

            this.IncludeClientResource(this.GetSideBySideStyleSheetResource());

            // The client script receives these arguments through the AdvancedSettingsPage.Init
            // entry point; DataUrl is bound to Restart, not to a data loader.
            var container = new KnockoutContainer(this)
            {
                EntryPoint = "AdvancedSettingsPage.Init",
                InputArguments = new
                {
                    OverviewUrl = AdministrationOverviewPage.BuildUrl(),
                    DataUrl =  DynamicHttpHandling.GetJavascriptDataUrl(new Func<object>(Restart)),
                    SaveSettingUrl = DynamicHttpHandling.GetJavascriptDataUrl(new Func<string, object, object>(ChangeSetting)),
                    Model = settings
                }
            };

            this.MainContent.Add(container);
        }

        [AjaxMethod]
        private static object ChangeSetting(string name, object newValue)
        {
            // An unknown name throws instead of being ignored, so the AJAX call fails rather than
            // reporting success for a setting that does not exist.
            var s = AllSettings.GetSetting(name) ?? throw new InvalidOperationException($"Setting {name} not found.");
            // Whatever conversion or validation happens is left to the setting's Value setter;
            // true is returned only if that assignment does not throw.
            s.Value = newValue;

            return true;
        }

        [AjaxMethod]
        private static object Restart()
        {
            // InitiateShutdown only asks ASP.NET to unload the application domain and returns
            // right away, so true is sent back before the shutdown completes.
            HostingEnvironment.InitiateShutdown();
            return true;
        }
    }
}
