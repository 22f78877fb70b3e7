using System;
using System.Collections.Generic;
using System.Linq;
using System.Web;
using System.Web.UI;
using Privobex.BuildMaster.Extensibility;
using Privobex.BuildMaster.Extensibility.Recipes;
using static Privobex.BuildMaster.Util;
using Privobex.BuildMaster.Web.Security;
using Privobex.BuildMaster.Web.WebApplication.Controls.CoreLayout;
using Privobex.BuildMaster.Web.WebApplication.Pages;
using Privobex.BuildMaster.Web.WebApplication.Resources;
using Privobex.Web.HttpArgs;
using Privobex.Web.Controls;
using Privobex.Web;
using Privobex.Web.ClientResources;

namespace Privobex.BuildMaster.Web.Controls
{
    /// <summary>
    /// Denotes a reference to a page in a BuildMaster application
    /// </summary>
    public abstract class LegacyPageBase : CommonBuildMasterPageBase, IApplicationPage, IScopedByEnvironment, IScopedByApplication
    {
        /// <summary>
        /// The master path is kept here and never passed to the base setter, so RenderMode, the
        /// help sidebar and Render compare against it with exact, case-sensitive matches.
        /// </summary>
        private string masterPageFileSetTo;

        /// <summary>
        /// Constructs an instance of LegacyPageBase.
        /// </summary>
        public LegacyPageBase()
            : base()
        {
            // Resources are chosen in the constructor by the runtime type, before any master page
            // path is known.
            if (this is LegacyPopUpPageBase)
            {
                InitializeModalStyling();
            }
            else
            {
                IncludeClientResource(WebResources.buildmaster.layout_css);
                IncludeClientResource(WebResources.buildmaster.primary_master_js);
            }
        }

        protected override PageRenderMode RenderMode
        {
            get 
            {
                if (this.masterPageFileSetTo == "~/Resources/MasterPages/Application.master")
                    return PageRenderMode.Application;
                else
                    return PageRenderMode.Standard;
            }
        }
        /// <summary>
        /// Returns the ApplicationNavigationCategory to be used (ie Pipeline, Builds, Packages).
        /// </summary>
        public PrimaryApplicationNavigationCategory? ApplicationNavigationCategory
        {
            get
            {
                var attr = this.GetType().GetCustomAttribute<WebApplication.Pages.ApplicationNavigationCategoryAttribute>();
                if (attr != null)
                    return attr.Primary;

                return null;
            }
        }
        /// <summary>
        /// Gets the current applicationid.
        /// </summary>
        public int ApplicationId
        {
            get { return ApplicationContext.ApplicationId; }
        }
        /// <summary>
        /// Gets the EnvironmentId (FOR INTERNAL USE).
        /// </summary>
        int? IScopedByEnvironment.EnvironmentId { get { return this.EnvironmentId.NullIf(0); } }
        /// <summary>
        /// Gets the ApplicationId (FOR INTERNAL USE).
        /// </summary>
        int? IScopedByApplication.ApplicationId { get { return this.ApplicationId.NullIf(0); } }



        public void IncludeScript(IClientResource script)
        {
            this.IncludeClientResource(script);
        }

        /// <summary>
        /// Returns a value indicating the task that the current user needs permissions to 
        /// in order to view this page.
        /// </summary>
        protected abstract SecuredTask[] TasksPerformed { get; }
        /// <summary>
        /// Gets the EnvironmentId (FOR INTERNAL USE).
        /// </summary>
        protected virtual int EnvironmentId
        {
            get
            {
                return 0;
            }
        }


        /// <summary>
        /// The setter only records the value; the base MasterPageFile keeps whatever it had before.
        /// </summary>
        public override string MasterPageFile
        {
            get { return base.MasterPageFile; }
            set
            {
                masterPageFileSetTo = value;
            }
        }

        public HttpRequest Request
        {
            get { return this.Context.Request; }
        }

        public SecuredTask[] GetTasksPerformed()
        {
            // Tasks come from SecuredTaskRequired attributes joined with TasksPerformed; Union
            // drops duplicates.
            return this.GetType().GetCustomAttributes<SecuredTaskRequiredAttribute>().Select(a => a.Task).Union(this.TasksPerformed ?? new SecuredTask[0]).ToArray();
        }

        public virtual bool PerformLicenseCheck
        {
            get { return true; }
        }
        public virtual bool PerformSecurityCheck
        {
            get { return true; }
        }

        /// <summary>
        /// Gets the numeric ID belonging to the specified page key in the query string.
        /// </summary>
        protected int parseQueryStringId(string paramName)
        {
            return this.parseQueryStringId(paramName, false);
        }
        /// <summary>
        /// Gets the numeric ID belonging to the specified page key in the query string.
        /// </summary>
        protected int parseQueryStringId(string paramName, bool throwException)
        {
            int i;
            // A missing, non-numeric or out-of-range value yields 0.
            i = int.TryParse(HttpContext.Current.Request.QueryString[paramName], out i) ? i : 0;
            // With throwException, zero and negative IDs are rejected too, not just unparsable
            // ones.
            if (throwException && i <= 0)
                throw new ArgumentException("Invalid ID", paramName);
            return i;
        }

        protected static string BuildBaseUrl<TPage>(params KeyValuePair<string, object>[] args)
            where TPage : LegacyPageBase, new()
        {
            return HttpArgumentProvider.BuildUrl<TPage>(args);
        }
        protected static string BuildBaseUrl<TPage>(int applicationId, params KeyValuePair<string, object>[] args)
            where TPage : LegacyPageBase, new()
        {
            // Prefixes "/applications/{id}", e.g. id 7 gives "/applications/7" followed by the
            // page URL.
            return '/' + "applications" + '/' + applicationId + HttpArgumentProvider.BuildUrl<TPage>(args);
        }

        protected override void InitializeLiveHelpSidebar()
        {
            // Popup pages get no live help sidebar.
            if (this.masterPageFileSetTo == "~/Resources/MasterPages/Popup.master")
                return;

            base.InitializeLiveHelpSidebar();
        }

        protected override void Render(HtmlTextWriter writer)
        {
            // Popup pages render only the header and form inside a minimal HTML shell instead of
            // the normal page output.
            if (this.masterPageFileSetTo == "~/Resources/MasterPages/Popup.master")
            {
                // ensure that HTML standards are here
                writer.WriteLine("<!DOCTYPE html>");
                writer.WriteLine("<html>");
                this.Header.RenderControl(writer);
                writer.WriteLine("<body>");
                this.Form.RenderControl(writer);
                writer.WriteLine("</body>");
            }
            else
                base.Render(writer);
        }
    }
}
