/*
 * Base for pages built on PrivobexPageBase. The constructor loads the modal or non-modal client
 * bundle, the product stylesheet and the side-by-side stylesheet. The class supplies the shared
 * navigation bar, current-user control and notification bar, and helpers that close a modal page
 * by setting CloseModalOptions. Each helper replaces the whole options object, so only the last
 * call made while handling a request takes effect. It also gathers tags from attributes and offers
 * typed URL builders.
 */
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Web.Security;
using Privobex.Documentation;
using Privobex.Web;
using Privobex.Web.Controls;
using Privobex.Web.Controls.Layout;
using Privobex.Web.HttpArgs;
using Privobex.Web.PageFree;
using Privobex.Extensibility.SecureResources;
using Privobex.BuildMaster.Web;
using Privobex.BuildMaster.Web.WebApplication.Controls;
using Privobex.BuildMaster.WebApplication.Controls;
using Privobex.BuildMaster.Web.WebApplication.Resources;
using Privobex.Security;

namespace Privobex.BuildMaster.Web.WebApplication.Pages
{
    internal abstract class BuildMasterPage : PrivobexPageBase
    {
        /// <summary>
        /// The modal check picks which bundle to load. Because this runs in the base constructor,
        /// every derived page has these resources before its own constructor body adds more.
        /// </summary>
        protected BuildMasterPage()
        {
            if (this.IsModal())
                this.IncludeClientResources(WebResources.SimpleModalPage);
            else
                this.IncludeClientResources(WebResources.SimpleNonModalPage);

            this.IncludeClientResource(WebResources.buildmaster_css);
            this.IncludeClientResource(this.GetSideBySideStyleSheetResource());
        }

        /// <summary>
        /// A new navigation and notification bar is created on each call, while the current-user
        /// control is the shared Instance.
        /// </summary>
        public override ISimpleControl GetNavigationBar() => new TopNavigationBar();
        public override ISimpleControl GetCurrentUserControl() => CurrentUserControl.Instance;
        public override ISimpleControl GetNotificationBar() => new NotificationBar();

        /// <summary>Closes the modal page (refreshing the page below when asked).</summary>
        protected void CloseModalWindow(bool closingAction = false) => this.CloseModalOptions = new CloseModalOptions { TriggerRefresh = closingAction };

        /// <summary>Closes the modal page and sends the page below to the URL.</summary>
        protected void CloseModalWindow(string redirectParentUrl) => this.CloseModalOptions = new CloseModalOptions { RedirectParentUrl = redirectParentUrl };

        /// <summary>Closes the modal page, handing <paramref name="args"/> to the page below it.</summary>
        protected void CloseModalWindowWithArgs(object args) => this.CloseModalOptions = new CloseModalOptions { CloseModalArgs = args };

        /// <summary>
        /// Reads TagAttribute from the runtime type, so tags declared on the concrete subclass
        /// count, and always appends "buildmaster". Distinct removes repeats, so a page that
        /// already tags itself "buildmaster" lists it once. Subclasses can override this to change
        /// the set.
        /// </summary>
        protected virtual IEnumerable<string> GetTags()
        {
            return this.GetType()
                .GetCustomAttributes<TagAttribute>()
                .Select(a => a.Tag)
                .Concat(new[] { "buildmaster" })
                .Distinct();
        }

        /// <summary>
        /// The fixed-arity overloads forward their arguments unchanged to
        /// HttpArgumentProvider.BuildUrl. The new() constraint limits TPage to concrete pages
        /// derived from this class.
        /// </summary>
        protected static string BuildBaseUrl<TPage>()
            where TPage : BuildMasterPage, new()
        {
            return HttpArgumentProvider.BuildUrl<TPage>();
        }
        protected static string BuildBaseUrl<TPage>(KeyValuePair<string, object> arg)
            where TPage : BuildMasterPage, new()
        {
            return HttpArgumentProvider.BuildUrl<TPage>(arg);
        }
        protected static string BuildBaseUrl<TPage>(KeyValuePair<string, object> arg1, KeyValuePair<string, object> arg2)
            where TPage : BuildMasterPage, new()
        {
            return HttpArgumentProvider.BuildUrl<TPage>(arg1, arg2);
        }
        protected static string BuildBaseUrl<TPage>(KeyValuePair<string, object> arg1, KeyValuePair<string, object> arg2, KeyValuePair<string, object> arg3)
            where TPage : BuildMasterPage, new()
        {
            return HttpArgumentProvider.BuildUrl<TPage>(arg1, arg2, arg3);
        }
        protected static string BuildBaseUrl<TPage>(KeyValuePair<string, object> arg1, KeyValuePair<string, object> arg2, KeyValuePair<string, object> arg3, KeyValuePair<string, object> arg4)
            where TPage : BuildMasterPage, new()
        {
            return HttpArgumentProvider.BuildUrl<TPage>(arg1, arg2, arg3, arg4);
        }
        /// <summary>
        /// The params overload covers any number of query arguments, including none.
        /// </summary>
        protected static string BuildBaseUrl<TPage>(params KeyValuePair<string, object>[] arguments)
            where TPage : BuildMasterPage, new()
        {
            return HttpArgumentProvider.BuildUrl<TPage>(arguments);
        }
    }
}
