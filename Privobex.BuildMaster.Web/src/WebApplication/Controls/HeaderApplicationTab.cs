/*
 * Renders the header's application search box as an empty hidden input plus a script that starts a
 * client-side navigation widget with a JSON settings object. The settings carry favorites loaded
 * at render time and a data URL bound to GetApplications. The widget calls that URL with a search
 * term, and the method loads matching applications and all groups in parallel and keeps only
 * applications the user may view. ApplicationNavigationTree then arranges those results into
 * nested ApplicationNavigationMenuItem objects, serialized as id/text/children. Nothing is
 * rendered, and the AJAX method returns null, when no web user context is available.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Web;
using System.Web.UI;
using Privobex.BuildMaster.Data;
using Privobex.BuildMaster.Data.Tables;
using Privobex.BuildMaster.Users;
using Privobex.BuildMaster.Web;
using Privobex.BuildMaster.Web.Controls;
using Privobex.BuildMaster.Web.Security;
using Privobex.BuildMaster.Web.WebApplication.Pages;
using Privobex.BuildMaster.Web.WebApplication.Pages.Applications;
using Privobex.Diagnostics;
using static Privobex.PrivobexLib;
using static Privobex.PrivobexLib.Util;
using Privobex.Security;
using Privobex.Web;
using Privobex.Web.Controls;
using Privobex.Web.Handlers;
using static Privobex.BuildMaster.Data.DB;

namespace Privobex.BuildMaster.Web.WebApplication.Controls
{
    public sealed class HeaderApplicationTab : Control, ISimpleControl
    {
        /// <summary>
        /// The current application. Its name becomes the box's text and its id the preselected
        /// entry; it is null when no application is current.
        /// </summary>
        private ApplicationId? ApplicationId { get; }

        public HeaderApplicationTab(ApplicationId? applicationId)
        {
            this.ApplicationId = applicationId;
        }

        protected override void Render(HtmlTextWriter writer)
        {
            // Render only wraps the writer, keeping its indent, so WriteHtml can also be called
            // directly by code that already holds a SlimHtmlTextWriter.
            using (var sw = new SlimHtmlTextWriter(writer, writer.Indent))
            {
                this.WriteHtml(sw);
            }
        }
        /// <summary>
        /// Returns null, not an empty list, when there is no user, no favorite ids, or none of the
        /// ids match an application. Otherwise it returns a single "Favorites" entry with id "f"
        /// whose children are the favorite applications as a flat list.
        /// </summary>
        private static object GetFavoriteApplications()
        {
            if (!WebUserContext.IsAvailable)
            {
                return null;
            }

            var favoriteIds = UserConfig.FavoriteApplicationIds.ToList();
            if (favoriteIds.Count == 0)
                return null;

            // The ids are passed as one comma-joined string, so favorites 3 and 7 become "3,7".
            var favoriteApps = DB.Applications_GetSpecifiedApplications(string.Join(",", favoriteIds));

            if (favoriteApps.Count == 0)
                return null;

            return new[] { new ApplicationNavigationMenuItem("f", "Favorites", favoriteApps.Select(a => new ApplicationNavigationMenuItem(a))) };
        }

        /// <summary>
        /// Reached through the URL built in WriteHtml. The search term comes from the client
        /// widget.
        /// </summary>
        [AjaxMethod]
        private async static System.Threading.Tasks.Task<object> GetApplications(string searchTerm)
        {
            if (!WebUserContext.IsAvailable)
            {
                return null;
            }

            // kick off both async requests and then wait
            var appsTask = new Context(false).Applications_SearchApplicationsAsync(searchTerm);
            // Each query gets its own context so both can run at the same time before WhenAll
            // waits for them.
            var appGroupsTask = new Context(false).ApplicationGroups_GetApplicationGroupsAsync();
            await System.Threading.Tasks.Task.WhenAll(appsTask, appGroupsTask);

            // Each application is checked for view permission with its own group and id. Groups
            // are not filtered here; Enumerate later drops top-level groups that end up holding no
            // applications.
            return new ApplicationNavigationTree(
                appsTask.Result.Where(a => WebUserContext.CanPerformTask(BuildMasterSecuredTask.Applications_Applications_View, a.ApplicationGroup_Id, a.Application_Id)).ToList(),
                appGroupsTask.Result
            ).Enumerate();
        }
        public void WriteHtml(SlimHtmlTextWriter writer)
        {
            if (!WebUserContext.IsAvailable)
            {
                return;
            }

            writer.Write("<div id=\"header-app-search\">");

            writer.Write("<input type=\"hidden\" id=\"privobex-bm-appnav\" />");

            writer.Write("</div>");
            writer.Write("<script type=\"text/javascript\">");
            writer.Write("$(function(){");
            writer.Write("$('#privobex-bm-appnav').inedobm_appnav(");

            // applicationDisplayText is HTML-encoded before it is written as JSON.
            // canCreateNewApplication holds the create page's URL, or null when the user may not
            // create applications.
            JavaScript.WriteJson(writer,
                new
                {
                    getAppInfoFunctionUrl = DynamicHttpHandling.GetJavascriptDataUrl((Func<string, Object>)GetApplications),
                    favorites = GetFavoriteApplications(),
                    applicationDisplayText = HttpUtility.HtmlEncode(this.ApplicationId?.Name ?? "Search applications..."),
                    currentApplicationId = this.ApplicationId?.Id.ToString(),
                    allApplicationsUrl = AllApplicationsPage.BuildUrl(),
                    canCreateNewApplication = WebUserContext.CanPerformTask(BuildMasterSecuredTask.Applications_Create_Applications) ? CreateNewApplication62Page.BuildUrl() : null,
                    multilevelSupported = false
                }
            );

            // Closes the widget call and the document-ready function opened above.
            writer.Write(");});");
            writer.Write("</script>");
        }

        #region sub classes
        /// <summary>
        /// Indexes groups by parent id and applications by group id. A null parent or group maps to
        /// key 0, which is treated as the root level.
        /// </summary>
        private sealed class ApplicationNavigationTree
        {
            private ILookup<int, ApplicationGroups> groupedApplicationGroups;
            private ILookup<int, Applications_Slim> groupedApplications;

            public ApplicationNavigationTree(IEnumerable<Applications_Slim> applications, IEnumerable<ApplicationGroups> applicationGroups)
            {
                this.groupedApplicationGroups = applicationGroups.ToLookup(g => g.Parent_ApplicationGroup_Id.GetValueOrDefault());
                this.groupedApplications = applications.ToLookup(a => a.ApplicationGroup_Id.GetValueOrDefault());
            }

            public IEnumerable<ApplicationNavigationMenuItem> Enumerate()
            {
                // A lookup returns an empty sequence for a missing key, so a search with no
                // results yields an empty tree rather than an error.
                var rootAppGroups = groupedApplicationGroups[0];
                var rootApps = groupedApplications[0];

                // Root groups come first, then ungrouped applications. The sequence is lazy and is
                // evaluated when it is serialized. Example: root group g1 holds only an empty
                // subgroup g2; g1's check recurses into g2, finds no children, returns false, and
                // g1 is omitted.
                return 
                    rootAppGroups.Select(g => this.BuildNavigationMenuItemRecursive(g)).Where(i => ContainsAnyDescendantApplications(i)) // omit empty groups
                    .Concat(rootApps.Select(a => new ApplicationNavigationMenuItem(a)));
            }

            /// <summary>
            /// The check never recurses into an application item, whose children are null, because
            /// any id without the "g" prefix makes Any return true first.
            /// </summary>
            private static bool ContainsAnyDescendantApplications(ApplicationNavigationMenuItem i) // determines if there are any applications, regardless of depth
            {
                return i.children.Any(c => !c.id.StartsWith("g") || ContainsAnyDescendantApplications(c));
            }
            /// <summary>
            /// The depth limit stops endless recursion if group parent ids form a loop. Past depth
            /// 25 it logs an error and returns an "Error" item with an empty id.
            /// </summary>
            private ApplicationNavigationMenuItem BuildNavigationMenuItemRecursive(ApplicationGroups applicationGroup, int depth = 0)
            {
                if (depth > 25)
                {
                    Logger.Error("Navigation menu depth is too large (depth should be < 25)");
                    return new ApplicationNavigationMenuItem("", "Error");
                }

                var appGroups = groupedApplicationGroups[applicationGroup.ApplicationGroup_Id]; 
                var apps = groupedApplications[applicationGroup.ApplicationGroup_Id];

                // Group ids get a "g" prefix, so group 12 becomes "g12" while application 12 stays
                // "12". This keeps the two kinds distinct and lets
                // ContainsAnyDescendantApplications recognize groups. Subgroups are listed before
                // the group's applications.
                return new ApplicationNavigationMenuItem(
                    "g" + applicationGroup.ApplicationGroup_Id.ToString(), 
                    applicationGroup.ApplicationGroup_Name, 
                    appGroups.Select(g => this.BuildNavigationMenuItemRecursive(g, depth + 1)).Concat
                    (apps.Select(a => new ApplicationNavigationMenuItem(a)))
                );
            }
        }
        /// <summary>
        /// Serialized as-is into the JSON the script receives, so the lowercase property names are
        /// the keys it sees.
        /// </summary>
        private sealed class ApplicationNavigationMenuItem
        {
            public ApplicationNavigationMenuItem(string id, string text, IEnumerable<ApplicationNavigationMenuItem> children = null)
            {
                this.id = id;
                // Text is HTML-encoded here, so every name reaches the client already escaped.
                this.text = HttpUtility.HtmlEncode(text);
                this.children = children;
            }

            /// <summary>
            /// Application items use the plain numeric id and have null children.
            /// </summary>
            public ApplicationNavigationMenuItem(Applications_Slim app) 
                : this(app.Application_Id.ToString(), app.Application_Name)
            {
            }
            public ApplicationNavigationMenuItem(Applications_Slim app, IEnumerable<ApplicationNavigationMenuItem> children)
                : this(app)
            {
                // Replaces the null children set by the chained constructor.
                this.children = children;
            }

            public string id { get; }
            public string text { get; }
            public IEnumerable<ApplicationNavigationMenuItem> children { get; }

        }
        #endregion
    }

}
