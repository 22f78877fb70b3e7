/*
 * Base for pages built on SimplePageBase. It adds a favicon link, the shared navigation, user and
 * notification controls, and a fixed set of client resources. Initialization runs the base first,
 * then lets a subclass build its controls through either the async or the sync hook. It reports
 * the product version from the assembly's informational version attribute. Its URL builders either
 * prefix an application slug or build plain page URLs.
 */
using System;
using System.Collections.Generic;
using System.Reflection;
using System.Threading.Tasks;
using System.Web;
using Privobex.Extensibility;
using Privobex.Serialization;
using Privobex.Web;
using Privobex.Web.Controls;
using Privobex.Web.Controls.Layout;
using Privobex.Web.HttpArgs;
using Privobex.Web.PageFree;
using Privobex.Extensibility.SecureResources;
using Privobex.BuildMaster.Web;
using Privobex.BuildMaster.Web.WebApplication.Controls;
using Privobex.BuildMaster.WebApplication.Controls;
using Privobex.BuildMaster.Licensing;
using Privobex.BuildMaster.Web.WebApplication.PageFree;
using Privobex.BuildMaster.Web.WebApplication.Resources;
using Privobex.Security;

namespace Privobex.BuildMaster.Web.WebApplication.Pages
{
    internal abstract class BuildMasterSimplePage : SimplePageBase
    {
        /// <summary>
        /// Lazy reads the attribute once, on first use, and shares the value across all pages. It
        /// is null if the assembly lacks the attribute.
        /// </summary>
        private static readonly Lazy<string> productVersion = new Lazy<string>(() => typeof(BuildMasterSimplePage).Assembly.GetCustomAttribute<AssemblyInformationalVersionAttribute>()?.InformationalVersion);
        protected BuildMasterSimplePage()
        {
            // Added in the constructor, so every derived page carries the favicon link in its
            // head.
            this.HeadContent.AddLiteral(@"<link rel=""icon"" type=""image/x-icon"" href=""/resources/images/favicon.ico"" />");
        }

        public override ISimpleControl GetNavigationBar() => new TopNavigationBar();
        public override ISimpleControl GetCurrentUserControl() => CurrentUserControl.Instance;
        public override ISimpleControl GetNotificationBar() => new NotificationBar();

        /// <summary>Closes the modal page (refreshing the page below when asked).</summary>
        protected new void CloseModalWindow(bool refreshParent) => base.CloseModalWindow(refreshParent);

        /// <summary>Closes the modal page, handing <paramref name="args"/> to the page below it.</summary>
        protected void CloseModalWindowWithArgs(object args) => this.CloseModalOptions = new CloseModalOptions { CloseModalArgs = args };

        /// <summary>
        /// Reads UserContext.Current on each access rather than storing it.
        /// </summary>
        public UserContext User => UserContext.Current;

        /// <summary>
        /// Loads the modal or non-modal bundle, the product stylesheet, and the side-by-side
        /// stylesheet and script, then calls the base so its resources follow these.
        /// </summary>
        protected override void IncludePageClientResources()
        {
            if (this.IsModal)
                this.IncludeClientResources(WebResources.SimpleModalPage);
            else
                this.IncludeClientResources(WebResources.SimpleNonModalPage);

            this.IncludeClientResource(WebResources.buildmaster_css);
            this.IncludeClientResource(this.GetSideBySideStyleSheetResource());
            this.IncludeClientResource(this.GetSideBySideJavaScriptResource());

            base.IncludePageClientResources();
        }

        /// <summary>
        /// The base initialization must finish before child controls are built. If
        /// CreateChildControlsAsync returns a task, it is awaited and CreateChildControls is not
        /// called. If it returns null, the sync method runs instead.
        /// </summary>
        protected override async Task InitializeAsync()
        {
            await base.InitializeAsync();

            var task = this.CreateChildControlsAsync();
            if (task != null)
            {
                await task;
            }
            else
            {
                this.CreateChildControls();
            }
        }
        /// <summary>
        /// Sync hook for building page content; empty by default.
        /// </summary>
        protected virtual void CreateChildControls()
        {
        }
        /// <summary>
        /// Returning null, not a completed task, is the signal to fall back to CreateChildControls.
        /// Returning Task.CompletedTask from an override would skip the sync hook.
        /// </summary>
        protected virtual Task CreateChildControlsAsync()
        {
            return null;
        }

        /// <summary>
        /// Passes the cached assembly version together with the base class's text to
        /// AH.CoalesceString.
        /// </summary>
        protected override string GetProductVersionText()
        {
            return AH.CoalesceString(productVersion.Value, base.GetProductVersionText());
        }

        /// <summary>
        /// The global application gives an empty prefix, so the URL stays at the site root. For Id
        /// 5 the prefix is "/applications/5", placed in front of the page URL.
        /// </summary>
        private static string GetApplicationSlug(ApplicationId applicationId) => !applicationId.IsGlobal ? ("/applications/" + applicationId.Id) : string.Empty;

        /// <summary>
        /// Application-scoped builders: the slug is prepended to the URL built for an
        /// IApplicationHandler page with the given query arguments.
        /// </summary>
        protected static string BuildUrlBase<TPage>(ApplicationId applicationId)
            where TPage : IApplicationHandler, new()
        {
            return GetApplicationSlug(applicationId) + HttpArgumentProvider.BuildUrl<TPage>();
        }
        protected static string BuildUrlBase<TPage>(ApplicationId applicationId, KeyValuePair<string, object> arg)
            where TPage : IApplicationHandler, new()
        {
            return GetApplicationSlug(applicationId) + HttpArgumentProvider.BuildUrl<TPage>(arg);
        }
        protected static string BuildUrlBase<TPage>(ApplicationId applicationId, KeyValuePair<string, object> arg1, KeyValuePair<string, object> arg2)
            where TPage : IApplicationHandler, new()
        {
            return GetApplicationSlug(applicationId) + HttpArgumentProvider.BuildUrl<TPage>(arg1, arg2);
        }
        protected static string BuildUrlBase<TPage>(ApplicationId applicationId, KeyValuePair<string, object> arg1, KeyValuePair<string, object> arg2, KeyValuePair<string, object> arg3)
            where TPage : IApplicationHandler, new()
        {
            return GetApplicationSlug(applicationId) + HttpArgumentProvider.BuildUrl<TPage>(arg1, arg2, arg3);
        }
        protected static string BuildUrlBase<TPage>(ApplicationId applicationId, KeyValuePair<string, object> arg1, KeyValuePair<string, object> arg2, KeyValuePair<string, object> arg3, KeyValuePair<string, object> arg4)
            where TPage : IApplicationHandler, new()
        {
            return GetApplicationSlug(applicationId) + HttpArgumentProvider.BuildUrl<TPage>(arg1, arg2, arg3, arg4);
        }
        protected static string BuildUrlBase<TPage>(ApplicationId applicationId, params KeyValuePair<string, object>[] args)
            where TPage : IApplicationHandler, new()
        {
            return GetApplicationSlug(applicationId) + HttpArgumentProvider.BuildUrl<TPage>(args);
        }

        /// <summary>
        /// Unscoped builders for pages derived from this class; they forward straight to
        /// HttpArgumentProvider with no slug.
        /// </summary>
        protected static string BuildUrlBase<TPage>()
            where TPage : BuildMasterSimplePage, new()
        {
            return HttpArgumentProvider.BuildUrl<TPage>();
        }
        protected static string BuildUrlBase<TPage>(KeyValuePair<string, object> arg)
            where TPage : BuildMasterSimplePage, new()
        {
            return HttpArgumentProvider.BuildUrl<TPage>(arg);
        }
        protected static string BuildUrlBase<TPage>(KeyValuePair<string, object> arg1, KeyValuePair<string, object> arg2)
            where TPage : BuildMasterSimplePage, new()
        {
            return HttpArgumentProvider.BuildUrl<TPage>(arg1, arg2);
        }
        protected static string BuildUrlBase<TPage>(KeyValuePair<string, object> arg1, KeyValuePair<string, object> arg2, KeyValuePair<string, object> arg3)
            where TPage : BuildMasterSimplePage, new()
        {
            return HttpArgumentProvider.BuildUrl<TPage>(arg1, arg2, arg3);
        }
        protected static string BuildUrlBase<TPage>(KeyValuePair<string, object> arg1, KeyValuePair<string, object> arg2, KeyValuePair<string, object> arg3, KeyValuePair<string, object> arg4)
            where TPage : BuildMasterSimplePage, new()
        {
            return HttpArgumentProvider.BuildUrl<TPage>(arg1, arg2, arg3, arg4);
        }
        protected static string BuildUrlBase<TPage>(params KeyValuePair<string, object>[] args)
            where TPage : BuildMasterSimplePage, new()
        {
            return HttpArgumentProvider.BuildUrl<TPage>(args);
        }
    }
}
