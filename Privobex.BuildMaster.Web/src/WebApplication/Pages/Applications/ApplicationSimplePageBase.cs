/*
 * Base for pages scoped to one application. The id is read lazily from the request, first from a
 * path starting /applications/{number}, then from an applicationId query value, and the
 * application row and configuration are loaded on demand from it. The BuildBaseUrl overloads emit
 * that same path shape, so ids written into links are read back by the same rule.
 */
using System;
using System.Collections.Generic;
using System.Reflection;
using System.Text.RegularExpressions;
using System.Web;
using Privobex.BuildMaster.Applications;
using Privobex.BuildMaster.Data.Tables;
using Privobex.BuildMaster.Web.Security;
using Privobex.BuildMaster.Web.WebApplication.Controls.CoreLayout;
using Privobex.Web.Controls;
using Privobex.Web.HttpArgs;
using Privobex.Web.PageFree;
using Privobex.Web.UI;

namespace Privobex.BuildMaster.Web.WebApplication.Pages.Applications
{
    internal abstract class ApplicationSimplePageBase : BuildMasterSimplePage, ISecuredByApplication
    {
        /// <summary>
        /// Anchored at the path start and case-insensitive: '/Applications/15/builds' yields 15,
        /// while '/x/applications/15' does not match and falls through to the query string.
        /// </summary>
        private static readonly LazyRegex ApplicationIdRegex = new LazyRegex(
            @"^/applications/(?<1>[0-9]+)",
            RegexOptions.Compiled | RegexOptions.ExplicitCapture | RegexOptions.IgnoreCase | RegexOptions.CultureInvariant
        );

        private Lazy<ApplicationConfiguration> applicationConfiguration;
        /// <summary>
        /// Evaluated at most once per page instance, on first read, which must happen while
        /// HttpContext.Current holds the request.
        /// </summary>
        private Lazy<int?> applicationId = new Lazy<int?>(() => GetApplicationId());

        protected ApplicationSimplePageBase()
        {
            // Built on first use from the cached application row; when TryCreate yields null a
            // default configuration is used, so the property is never null.
            this.applicationConfiguration = new Lazy<ApplicationConfiguration>(() => ApplicationConfiguration.TryCreate(this.ApplicationInfo) ?? new ApplicationConfiguration());
        }

        public Applications_Extended ApplicationInfo => ApplicationCache.GetApplication(this.ApplicationId);
        public ApplicationConfiguration ApplicationConfiguration => this.applicationConfiguration.Value;
        /// <summary>
        /// Throws when neither path nor query string supplies an id, whereas the
        /// ISecuredByApplication member below returns that null instead.
        /// </summary>
        public virtual int ApplicationId => this.applicationId.Value ?? throw new InvalidOperationException("An application has not been specified.");
        /// <summary>
        /// Read from the attribute on the concrete page class; null when the class has none.
        /// </summary>
        public virtual PrimaryApplicationNavigationCategory? ApplicationNavigationCategory => this.GetType().GetCustomAttribute<ApplicationNavigationCategoryAttribute>()?.Primary;

        int? ISecuredByApplication.ApplicationId => this.applicationId.Value;

        /// <summary>
        /// For id 42 the result is '/applications/42' followed by the page part from
        /// HttpArgumentProvider, the form GetApplicationId parses back.
        /// </summary>
        protected static string BuildBaseUrl<TPage>(int applicationId) where TPage : ApplicationSimplePageBase, new()
        {
            return "/applications/" + applicationId + HttpArgumentProvider.BuildUrl<TPage>();
        }
        protected static string BuildBaseUrl<TPage>(int applicationId, KeyValuePair<string, object> arg) where TPage : ApplicationSimplePageBase, new()
        {
            return "/applications/" + applicationId + HttpArgumentProvider.BuildUrl<TPage>(arg);
        }
        protected static string BuildBaseUrl<TPage>(int applicationId, KeyValuePair<string, object> arg1, KeyValuePair<string, object> arg2) where TPage : ApplicationSimplePageBase, new()
        {
            return "/applications/" + applicationId + HttpArgumentProvider.BuildUrl<TPage>(arg1, arg2);
        }
        protected static string BuildBaseUrl<TPage>(int applicationId, KeyValuePair<string, object> arg1, KeyValuePair<string, object> arg2, KeyValuePair<string, object> arg3) where TPage : ApplicationSimplePageBase, new()
        {
            return "/applications/" + applicationId + HttpArgumentProvider.BuildUrl<TPage>(arg1, arg2, arg3);
        }
        protected static string BuildBaseUrl<TPage>(int applicationId, KeyValuePair<string, object> arg1, KeyValuePair<string, object> arg2, KeyValuePair<string, object> arg3, KeyValuePair<string, object> arg4) where TPage : ApplicationSimplePageBase, new()
        {
            return "/applications/" + applicationId + HttpArgumentProvider.BuildUrl<TPage>(arg1, arg2, arg3, arg4);
        }
        protected static string BuildBaseUrl<TPage>(int applicationId, params KeyValuePair<string, object>[] args) where TPage : ApplicationSimplePageBase, new()
        {
            return "/applications/" + applicationId + HttpArgumentProvider.BuildUrl<TPage>(args);
        }

        private static int? GetApplicationId()
        {
            var request = HttpContext.Current.Request;

            var match = ApplicationIdRegex.Match(request.Url.AbsolutePath);
            if (match.Success)
            {
                // The group holds only digits, but a run too long for an int makes int.Parse throw
                // OverflowException instead of falling back to the query string.
                return int.Parse(match.Groups[1].Value);
            }
            else
            {
                // A missing or non-numeric applicationId value gives null.
                if (int.TryParse(request.QueryString["applicationId"], out int id))
                    return id;
                return null;
            }
        }
    }
}
