/*
 * Base for application settings pages that fixes the shared frame. Its sealed CreateChildControls
 * prefixes the title with the application name and adds the banner and the settings tabs for the
 * subclass's Tab. It then hands the content controls to CreateContentControls.
 */
using System.Web.UI;
using Privobex.BuildMaster.Web.WebApplication.Controls;
using Privobex.Web.Controls;
using Privobex.Web.Controls.Layout;

namespace Privobex.BuildMaster.Web.WebApplication.Pages.Applications
{
    internal abstract class ApplicationSettingsPageBase : ApplicationPageBase
    {
        protected ApplicationSettingsPageBase()
        {
        }

        protected abstract ApplicationSettingsTabs.SelectedTab Tab { get; }

        protected sealed override void CreateChildControls()
        {
            var ctlContent = new ContentContainer();

            // Must run before the banner is created, since the banner receives this.Title.
            this.Title = this.ApplicationName + " " + this.Title;
            base.MainContent.Add(
                new ApplicationNavigationBanner(this.ApplicationId, this.Title),
                ctlContent
            );

            ctlContent.Controls.Add(new ContentContainer(new ApplicationSettingsTabs(this.Tab, this.ApplicationId)));

            this.CreateContentControls(ctlContent.Controls);
        }

        protected abstract void CreateContentControls(ControlCollection container);

        /// <summary>
        /// Hides the base MainContent and throws, so subclasses add controls to the collection
        /// passed to CreateContentControls.
        /// </summary>
        protected ControlCollection MainContent => throw new System.NotSupportedException("Use container instead.");
    }
}
