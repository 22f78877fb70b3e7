/*
 * Renders the application navigation bar: one item per category, some with a nested list of
 * sub-pages. Each link appears as a link only when the user may perform one of its listed tasks
 * for ApplicationId, and otherwise as plain text. The selected category comes from
 * SelectedCategory or, when that is null, from the ApplicationNavigationCategoryAttribute on the
 * current HTTP handler's type, and that item gets the "selected" class.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Web;
using Privobex.BuildMaster.Web.Security;
using Privobex.BuildMaster.Web.WebApplication.Pages;
using Privobex.BuildMaster.Web.WebApplication.Pages.Applications;
using Privobex.Security;
using Privobex.Web.Controls;
using Privobex.Web.Controls.ButtonLinks;
using Privobex.Web.Controls.SimpleHtml;

namespace Privobex.BuildMaster.Web.WebApplication.Controls.CoreLayout
{
    /// <summary>
    /// Provides a container for the primary elements of the main content area.
    /// </summary>
    public sealed class ApplicationDropdownNavigationBar : Div
    {
        /// <summary>
        /// The "selected" class is added during Initialize, so Selected has to be set before the
        /// item initializes.
        /// </summary>
        private class PrimaryNavLi : Li
        {
            public PrimaryNavLi()
            {
            }
            public PrimaryNavLi(object content)
                : base(content)
            {
            }

            public PrimaryNavLi(params object[] content)
                : base(content)
            {
            }

            public bool Selected { get; set; }
            protected override void Initialize()
            {
                base.Initialize();

                if (this.Selected)
                {
                    this.Classes.Add("selected");
                }
            }
        }

        public ApplicationDropdownNavigationBar()
        {
            this.Classes.Add("content-container");
            this.Classes.Add("application-dropdown-navigation-bar");
        }

        /// <summary>
        /// Used both to build every URL and to scope each permission check.
        /// </summary>
        public int ApplicationId { get; set; }

        /// <summary>
        /// When null, Initialize falls back to the current page's attribute.
        /// </summary>
        public PrimaryApplicationNavigationCategory? SelectedCategory { get; set; }

        /// <summary>
        /// One item per category the application's pages use, linking that category's main page;
        /// with no SelectedCategory given, the current page's own category is marked.
        /// </summary>
        protected override void Initialize()
        {
            base.Initialize();
            var id = this.ApplicationId;
            // Unwraps an AsyncHandlerWrapper so the attribute is read from the actual page type;
            // with no current HTTP context the handler is null and no item is selected.
            var handler = HttpContext.Current?.Handler is Privobex.Web.Handlers.AsyncHandlerWrapper wrapper ? wrapper.Handler : HttpContext.Current?.Handler;
            var selected = this.SelectedCategory ?? handler?.GetType().GetCustomAttribute<ApplicationNavigationCategoryAttribute>()?.Primary;
            // Compares with the resolved category; when that is null no item matches, so none is
            // marked.
            PrimaryNavLi Nav(PrimaryApplicationNavigationCategory category, params object[] content) => new PrimaryNavLi(content) { Selected = category == selected };

            // Pipelines and the configuration items pass no tasks, so their links fall back to the
            // Log_ViewExecutionLog check in TaskRestricted.
            this.Controls.Add(new Ul(
                Nav(PrimaryApplicationNavigationCategory.Overview, this.TaskRestricted(ApplicationOverviewPage.BuildUrl(id), "Overview", BuildMasterSecuredTask.ViewApplication)),
                Nav(PrimaryApplicationNavigationCategory.Builds, this.TaskRestricted(Pages.Builds.ListBuildsPage.BuildUrl(id), "Builds", BuildMasterSecuredTask.ViewApplication), new Ul(
                    this.TaskRestrictedLi(Pages.Builds.ListBuildsPage.BuildUrl(id), "Builds", BuildMasterSecuredTask.ViewApplication),
                    this.TaskRestrictedLi(Pages.Applications.Releases.ListReleasesPage.BuildUrl(id), "Releases", BuildMasterSecuredTask.ViewApplication))),
                Nav(PrimaryApplicationNavigationCategory.Workflows, this.TaskRestricted(Pages.Pipelines.ListPipelinesPage.BuildUrl(id), "Pipelines")),
                Nav(PrimaryApplicationNavigationCategory.ConfigurationAndDatabases, this.TaskRestricted(Pages.Applications.Configuration.ConfigurationFileOverviewPage.BuildUrl(id), "Configuration & Databases"), new Ul(
                    this.TaskRestrictedLi(Pages.Applications.Configuration.ConfigurationFileOverviewPage.BuildUrl(id), "Configuration Files"),
                    this.TaskRestrictedLi(Pages.Scripts.ListScriptsPage.BuildUrl(id), "Scripts"),
                    this.TaskRestrictedLi(Pages.Applications.ChangeScripts.ChangeScriptsOverviewPage.BuildUrl(id), "Change Scripts"),
                    this.TaskRestrictedLi(Pages.Databases.DatabasesOverviewPage.BuildUrl(id), "Databases", BuildMasterSecuredTask.ListDatabaseProviders))),
                Nav(PrimaryApplicationNavigationCategory.Settings, this.TaskRestricted(EditApplicationPage.BuildUrl(id), "Settings", BuildMasterSecuredTask.ManageApplications))
            ));
        }

        protected override IEnumerable<Privobex.Web.ClientResources.ClientResource> GetClientResources()
        {
            return new Privobex.Web.ClientResources.ClientResource[] {
                Privobex.Web.ClientResources.PrivobexLibWebCR.inedojq_frameddialog
            };
        }

        /// <summary>
        /// Like the overload below, but the caller also sets whether the item is visible.
        /// </summary>
        private Li TaskRestrictedLi(bool visible, string url, string name, params BuildMasterSecuredTask[] tasks)
        {
            return new Li(this.TaskRestricted(url, name, tasks)) { Visible = visible };
        }

        private Li TaskRestrictedLi(string url, string name, params BuildMasterSecuredTask[] tasks)
        {
            return new Li(this.TaskRestricted(url, name, tasks));
        }

        /// <summary>
        /// Applies the same permission check as TaskRestricted, but links through a ModalHyperLink
        /// instead of a plain anchor.
        /// </summary>
        private Li TaskRestrictedHlLi(string url, string name, params BuildMasterSecuredTask[] tasks)
        {
            var canNavigate = (tasks.DefaultIfEmpty(BuildMasterSecuredTask.Log_ViewExecutionLog).Any(task => WebUserContext.CanPerformTask(task, applicationId: this.ApplicationId)));

            if (!canNavigate)
            {
                return new Li(new Span(name));
            }

            return new Li(new ModalHyperLink(url, name));
        }



        /// <summary>
        /// With no tasks given, DefaultIfEmpty makes Log_ViewExecutionLog the required task; with
        /// several, any one suffices. For example, "Databases" needs only ListDatabaseProviders,
        /// and "Settings" needs ManageApplications.
        /// </summary>
        private Element TaskRestricted(string url, string name, params BuildMasterSecuredTask[] tasks)
        {
            var hasAnyTask = (tasks.DefaultIfEmpty(BuildMasterSecuredTask.Log_ViewExecutionLog).Any(task => WebUserContext.CanPerformTask(task, applicationId: this.ApplicationId)));

            if (!hasAnyTask)
            {
                return new Span(name);
            }

            return new A(url, name);
        }
    }
}
