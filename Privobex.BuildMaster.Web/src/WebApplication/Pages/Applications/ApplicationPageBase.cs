/*
 * Gives application pages the application they show and helpers that build links under that
 * application's path. ApplicationId reads the id from the request path. ApplicationRow and
 * ApplicationName look that id up in ApplicationCache on every read, and the explicit
 * ISecuredByApplication member passes the same id to the security side. The navigation category
 * comes from an attribute on the concrete page class. The BuildBaseUrl overloads put the
 * application segment in front of a page's own URL.
 */
using System;
using System.Collections.Generic;
using System.Web;
using Privobex.BuildMaster.Web.Security;
using Privobex.BuildMaster.Web.WebApplication.Controls.CoreLayout;
using Privobex.Web.HttpArgs;
using BMExt = Privobex.BuildMaster.Data.Tables;


namespace Privobex.BuildMaster.Web.WebApplication.Pages.Applications
{
    internal abstract class ApplicationPageBase : BuildMasterPage, ISecuredByApplication
    {
        protected ApplicationPageBase()
        {
        }

        public virtual int ApplicationId
        {
            get
            {
                // Group 1 of the module's application-id pattern holds the id. A path that doesn't
                // match, or a group that doesn't parse as an integer, gives 0 instead of an
                // exception, so callers must treat 0 as meaning no application.
                var match = BuildMasterHttpModule.ApplicationIdRegex.Match(this.Context.Request.Url.AbsolutePath);
                if (match.Success)
                    return AH.ParseInt(match.Groups[1].Value) ?? 0;
                else
                    return 0;
            }
        }

        public string ApplicationName
        {
            get
            {
                // The row is fetched again through the cache on each read. When no application has
                // the id, the name is null.
                var app = this.ApplicationRow;
                if (app != null)
                    return app.Application_Name;
                else
                    return null;
            }
        }
        public BMExt.Applications_Extended ApplicationRow
        {
            get
            {
                return ApplicationCache.GetApplication(this.ApplicationId);
            }
        }
        int? ISecuredByApplication.ApplicationId
        {
            get
            {
                // Widens the int to the nullable form without turning 0 into null, so an
                // unresolved path reaches the security check as application 0.
                return this.ApplicationId;
            }
        }

        public virtual PrimaryApplicationNavigationCategory? ApplicationNavigationCategory
        {
            get
            {
                // Reads the attribute from the runtime type, so each subclass picks its category
                // by attribute. A class without the attribute gets null.
                return this.GetType().GetCustomAttribute<ApplicationNavigationCategoryAttribute>()?.Primary;
            }
        }
        /// <summary>
        /// For application 5 this gives "/applications/5" followed by whatever HttpArgumentProvider
        /// builds for TPage. The overloads below differ only in how many query arguments they pass
        /// on.
        /// </summary>
        protected static string BuildBaseUrl<TPage>(int applicationId)
            where TPage : BuildMasterPage, ISecuredByApplication, new()
        {
            return "/applications/" + applicationId + HttpArgumentProvider.BuildUrl<TPage>();
        }
        protected static string BuildBaseUrl<TPage>(int applicationId, KeyValuePair<string, object> arg)
            where TPage : BuildMasterPage, ISecuredByApplication, new()
        {
            return "/applications/" + applicationId + HttpArgumentProvider.BuildUrl<TPage>(arg);
        }
        protected static string BuildBaseUrl<TPage>(int applicationId, KeyValuePair<string, object> arg1, KeyValuePair<string, object> arg2)
            where TPage : BuildMasterPage, ISecuredByApplication, new()
        {
            return "/applications/" + applicationId + HttpArgumentProvider.BuildUrl<TPage>(arg1, arg2);
        }
        protected static string BuildBaseUrl<TPage>(int applicationId, KeyValuePair<string, object> arg1, KeyValuePair<string, object> arg2, KeyValuePair<string, object> arg3)
            where TPage : BuildMasterPage, ISecuredByApplication, new()
        {
            return "/applications/" + applicationId + HttpArgumentProvider.BuildUrl<TPage>(arg1, arg2, arg3);
        }
        protected static string BuildBaseUrl<TPage>(int applicationId, KeyValuePair<string, object> arg1, KeyValuePair<string, object> arg2, KeyValuePair<string, object> arg3, KeyValuePair<string, object> arg4)
            where TPage : BuildMasterPage, ISecuredByApplication, new()
        {
            return "/applications/" + applicationId + HttpArgumentProvider.BuildUrl<TPage>(arg1, arg2, arg3, arg4);
        }
        protected static string BuildBaseUrl<TPage>(int applicationId, params KeyValuePair<string, object>[] args)
            where TPage : BuildMasterPage, ISecuredByApplication, new()
        {
            return "/applications/" + applicationId + HttpArgumentProvider.BuildUrl<TPage>(args);
        }
    }
}
