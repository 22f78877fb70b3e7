/*
 * Base class for pages that share BuildMaster page behaviour. It gives derived pages short-named
 * nested control types, administrator and service-status checks, and wrappers over WUtil date
 * formatting. It also lets a page find its companion stylesheet or script, whose path is built
 * from the page type's full name.
 */
using Privobex.BuildMaster.Web.Controls;
using Privobex.BuildMaster.Web.Security;
using Privobex.BuildMaster.Web.WebApplication;
using Privobex.BuildMaster.Web.WebApplication.Pages;
using Privobex.BuildMaster.Web.WebApplication.Pages.Administration;
using Privobex.Diagnostics;
using Privobex.Extensibility;
using Privobex.Web;
using Privobex.Web.ClientResources;
using Privobex.Web.Controls;
using Privobex.Web.PageFree;
using System;
using System.Collections.Generic;
using System.Web;
using WUtil = Privobex.BuildMaster.Web.WUtil;
using DateTimeFormat = Privobex.BuildMaster.Web.DateTimeFormat;

namespace Privobex.Common.WebApplication.Pages
{
    internal abstract class SharedSimplePage : BuildMasterSimplePage
    {
        protected SharedSimplePage()
        {
        }

        /// <summary>
        /// These sealed nested subclasses add no behaviour; derived pages use them to refer to the
        /// shared controls by short name.
        /// </summary>
        protected sealed class KnockoutContainer : Privobex.BuildMaster.Web.WebApplication.Controls.KnockoutContainer
        {
            public KnockoutContainer(IPrivobexPage page)
                : base(page)
            {
            }
        }
        protected sealed class SmallDeleteActionButton : Privobex.BuildMaster.Web.WebApplication.Controls.SmallDeleteActionButton
        {
            public SmallDeleteActionButton(ActionHandlerDirective actionHandler)
                : base(actionHandler)
            {
            }
            public SmallDeleteActionButton(ActionHandlerDirective actionHandler, string confirmationMessage)
                : base(actionHandler, confirmationMessage)
            {
            }
        }

        protected static string AdminOverviewBuildUrl()
        {
            return AdministrationOverviewPage.BuildUrl();
        }

        protected static bool HasAdminPrivileges => WebUserContext.CanPerformTask(SecuredTask.Global_Administration_Admin);
        /// <summary>
        /// True only when the configuration does not suppress the warning and the service reports
        /// Stopped.
        /// </summary>
        protected static bool ShowServiceWarning => !BuildMaster.BuildMasterConfig.Web.IgnoreServiceWarning && ServiceUtil.GetStatus() == ExtendedServiceStatus.Stopped;
        protected static IEnumerable<PrivobexExtension> GetExtensions()
        {
            return BuildMaster.Extensibility.ExtensionsManager.GetExtensions();
        }

        protected static string FormatUtcDateTime(DateTime? dateTime)
        {
            return WUtil.FormatUtcDateTime(dateTime);
        }
        /// <summary>
        /// The DateTimeOffset overloads pass on its UTC DateTime, and null stays null.
        /// </summary>
        protected static string FormatUtcDateTime(DateTimeOffset? dateTime)
        {
            return WUtil.FormatUtcDateTime(dateTime?.UtcDateTime);
        }
        protected static string FormatShortDateTime(DateTime? dateTime)
        {
            return WUtil.FormatUtcDateTime(dateTime, DateTimeFormat.ShortDateTime);
        }
        protected static string FormatShortDateTime(DateTimeOffset? dateTime)
        {
            return WUtil.FormatUtcDateTime(dateTime?.UtcDateTime, DateTimeFormat.ShortDateTime);
        }
        protected static string FormatFriendlyUserActionTime(string user, DateTime? dateTime, DateTimeFormat format = DateTimeFormat.LongDateTime)
        {
            return WUtil.FormatFriendlyUserActionTime(user, dateTime, format);
        }
        protected static string FormatFriendlyUserActionTime(string user, DateTimeOffset? dateTime, DateTimeFormat format = DateTimeFormat.LongDateTime)
        {
            return WUtil.FormatFriendlyUserActionTime(user, dateTime?.UtcDateTime, format);
        }

        /// <summary>
        /// Keeps what follows the first ".WebApplication." in the full type name, turns dots into
        /// slashes, appends ".cs" and lowercases the result. Example:
        /// Privobex.Common.WebApplication.Pages.Executions.ExecutionDetailsPage gives
        /// "/pages/executions/executiondetailspage.cs". Throws if the marker is absent.
        /// </summary>
        public static string GetResourcePath(Type type)
        {
            const string basePath = ".WebApplication.";
            string name = type.FullName;
            int index = name.IndexOf(".WebApplication.");
            if (index < 0)
                throw new InvalidOperationException("Type must be in namespace Privobex.Hedgehog.WebApplication");
            return "/" + (name.Substring(index + basePath.Length).Replace(".", "/") + ".cs").ToLower();
        }
        /// <summary>
        /// Appends ".css" to the resource path, for example
        /// "/pages/executions/executiondetailspage.cs.css"; the script variant below appends ".js"
        /// the same way.
        /// </summary>
        protected StylesheetResource GetSideBySideStyleSheetResource()
        {
            return new StylesheetResource(GetResourcePath(this.GetType()) + ".css");
        }
        protected JavascriptResource GetSideBySideJavascriptResource()
        {
            return new JavascriptResource(GetResourcePath(this.GetType()) + ".js");
        }
    }
}
