/*
 * Provides the base for data-bound pages that belong to one application. The one-parameter class
 * uses a single view model type for both incoming and outgoing data. ApplicationId is read from
 * ApplicationContext on each access. BuildMasterDpPageBase reads it and
 * ApplicationNavigationCategory through IApplicationPage to set up the application navigation bar,
 * which appears only for a positive id. The static BuildBaseUrl overloads let derived pages link
 * to other application-scoped pages by putting the application path in front of the URL that
 * HttpArgumentProvider builds.
 */
using System;
using System.Web;
using Privobex.BuildMaster.Web.Security;
using Privobex.Web;
using Privobex.BuildMaster.Web.WebApplication.Controls.CoreLayout;
using Privobex.Web.Controls;
using Privobex.Web.Controls.SimpleHtml;
using Privobex.Web.Controls.SimpleHtml.Navigation;
using Privobex.Web.Handlers;
using Privobex.Web.HttpArgs;
using static Privobex.PrivobexLib;
using Privobex.Web.Reporting;
using Privobex.Web.PageFree;
using System.Collections.Generic;
using Privobex.Web.DP;
using Privobex.BuildMaster.Web.Controls.CoreLayout;

namespace Privobex.BuildMaster.Web.WebApplication.Pages.Applications
{
    /// <summary>
    /// Passes TViewModel as both TDataIn and TDataOut, so it must meet the class and new()
    /// constraints of both.
    /// </summary>
    internal abstract class ApplicationDpPageBase<TViewModel> : ApplicationDpPageBase<TViewModel, TViewModel>
        where TViewModel : class, new()
    {
        protected ApplicationDpPageBase()
        {
        }
    }

    /// <summary>
    /// Base for pages scoped to one application; the application id comes from the request's
    /// application context.
    /// </summary>
    internal abstract class ApplicationDpPageBase<TDataIn, TDataOut> : BuildMasterDpPageBase<TDataIn, TDataOut>, IScopedByApplication, IApplicationPage
        where TDataIn : class, new()
        where TDataOut : class, new()
    {
        protected ApplicationDpPageBase()
        {
        }

        /// <summary>
        /// Virtual, so a derived page can supply its own id. That value then also reaches the
        /// nullable interface member and the navigation bar check, which hides the bar when the id
        /// is zero or negative.
        /// </summary>
        public virtual int ApplicationId => ApplicationContext.ApplicationId;
        /// <summary>
        /// The explicit interface member exposes the same id as a nullable value.
        /// </summary>
        int? IScopedByApplication.ApplicationId
        {
            // Delegates to the virtual property, so this value always has an id and is never null
            // here.
            get { return this.ApplicationId; }
        }

        /// <summary>
        /// Null when the page type has no navigation category attribute.
        /// </summary>
        public virtual PrimaryApplicationNavigationCategory? ApplicationNavigationCategory
        {
            get
            {
                // The attribute is looked up by reflection on every get; the result is not cached.
                var attr = this.GetType().GetCustomAttribute<ApplicationNavigationCategoryAttribute>();
                // The cast gives both branches of the conditional the same nullable type.
                return attr != null ? attr.Primary : (PrimaryApplicationNavigationCategory?)null;
            }
        }

        /// <summary>
        /// Prefixes the page URL with the application path. For example, id 5 gives
        /// "/applications/5" followed by the page URL.
        /// </summary>
        protected static string BuildBaseUrl<TPage>(int applicationId)
            where TPage : CanonicalPageBase, IScopedByApplication, new()
        {
            return "/applications/" + applicationId + HttpArgumentProvider.BuildUrl<TPage>();
        }
        /// <summary>
        /// The fixed-arity overloads avoid allocating a params array for the common cases.
        /// </summary>
        protected static string BuildBaseUrl<TPage>(int applicationId, KeyValuePair<string, object> arg)
            where TPage : CanonicalPageBase, IScopedByApplication, new()
        {
            return "/applications/" + applicationId + HttpArgumentProvider.BuildUrl<TPage>(arg);
        }
        protected static string BuildBaseUrl<TPage>(int applicationId, KeyValuePair<string, object> arg1, KeyValuePair<string, object> arg2)
            where TPage : CanonicalPageBase, IScopedByApplication, new()
        {
            return "/applications/" + applicationId + HttpArgumentProvider.BuildUrl<TPage>(arg1, arg2);
        }
        protected static string BuildBaseUrl<TPage>(int applicationId, KeyValuePair<string, object> arg1, KeyValuePair<string, object> arg2, KeyValuePair<string, object> arg3)
            where TPage : CanonicalPageBase, IScopedByApplication, new()
        {
            return "/applications/" + applicationId + HttpArgumentProvider.BuildUrl<TPage>(arg1, arg2, arg3);
        }
        protected static string BuildBaseUrl<TPage>(int applicationId, KeyValuePair<string, object> arg1, KeyValuePair<string, object> arg2, KeyValuePair<string, object> arg3, KeyValuePair<string, object> arg4)
            where TPage : CanonicalPageBase, IScopedByApplication, new()
        {
            return "/applications/" + applicationId + HttpArgumentProvider.BuildUrl<TPage>(arg1, arg2, arg3, arg4);
        }
        /// <summary>
        /// Used for five or more arguments, or when the caller already holds an array. A call with
        /// no extra arguments resolves to the first overload instead.
        /// </summary>
        protected static string BuildBaseUrl<TPage>(int applicationId, params KeyValuePair<string, object>[] args)
            where TPage : CanonicalPageBase, IScopedByApplication, new()
        {
            return "/applications/" + applicationId + HttpArgumentProvider.BuildUrl<TPage>(args);
        }
    }
}
