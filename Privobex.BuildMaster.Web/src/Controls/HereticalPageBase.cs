/*
 * Base page that moves content built before PreInit into the master page. Until PreInit, Controls
 * resolves to a detached holder control. At PreInit the holder is added under the master's
 * RubbishContent control, and that control's AdditionalHeadContent and MainContent children are
 * handed to the page's collections of the same names. The page also takes its render mode from the
 * assigned master page file, adds layout styles and scripts at PreRender, exposes application and
 * environment scope and secured tasks, and offers query-string helpers.
 */
using System;
using System.Linq;
using Privobex.BuildMaster.Web.WebApplication.Controls.CoreLayout;
using Privobex.BuildMaster.Web.WebApplication.Pages;
using System.Web.UI;
using Privobex.BuildMaster.Web.WebApplication.Resources;
using Privobex.BuildMaster.Web.Security;
using System.Web;
using Privobex.BuildMaster.Data;
using System.Text.RegularExpressions;

namespace Privobex.BuildMaster.Web.Controls
{
    public abstract class HereticalPageBase : CommonBuildMasterPageBase, IApplicationPage, IScopedByApplication, IScopedByEnvironment
    {
        private PageRenderMode renderMode;

        public HereticalPageBase()
        {
            // By PreRender the master page file can no longer change, so the resource choice sees
            // the final value.
            this.PreRender += (s, e) => this.IncludeLayoutClientResources();
            this.PreInit += HereticalPageBase_PreInit;
        }

        /// <summary>
        /// Holds the controls added before PreInit. Once PreInit points this field at the page
        /// itself, Controls falls through to the page's own collection.
        /// </summary>
        private Control maybeThis = new Control();

        public override ControlCollection Controls
        {
            get { return this.maybeThis != this ? this.maybeThis.Controls : base.Controls; }
        }

        public PrimaryApplicationNavigationCategory? ApplicationNavigationCategory
        {
            get
            {
                // Read from the concrete page type, so a derived page declares its category by
                // attribute; null when the attribute is absent.
                var attr = this.GetType().GetCustomAttribute<WebApplication.Pages.ApplicationNavigationCategoryAttribute>();
                if (attr != null)
                    return attr.Primary;

                return null;
            }
        }

        public override string MasterPageFile
        {
            get { return base.MasterPageFile; }
            set
            {
                // Matching is case-insensitive on the full virtual path. Any other master leaves
                // the render mode as it was.
                if (string.Equals("~/Resources/MasterPages/Application.master", value, StringComparison.OrdinalIgnoreCase))
                    this.renderMode = PageRenderMode.Application;
                else if (string.Equals("~/Resources/MasterPages/Modal.master", value, StringComparison.OrdinalIgnoreCase))
                    this.renderMode = PageRenderMode.Modal;

                base.MasterPageFile = value;
            }
        }
        public HttpRequest Request
        {
            get { return this.Context.Request; }
        }
        public virtual bool PerformLicenseCheck
        {
            get { return true; }
        }
        public virtual bool PerformSecurityCheck
        {
            get { return true; }
        }
        public virtual int ApplicationId
        {
            get { return ApplicationContext.ApplicationId; }
        }
        protected abstract SecuredTask[] TasksPerformed { get; }
        protected virtual int EnvironmentId
        {
            get { return 0; }
        }
        protected override PageRenderMode RenderMode
        {
            get { return this.renderMode; }
        }

        int? IScopedByApplication.ApplicationId { get { return this.ApplicationId.NullIf(0); } }
        int? IScopedByEnvironment.EnvironmentId { get { return this.EnvironmentId.NullIf(0); } }

        public void IncludeScript(Privobex.Web.ClientResources.IClientResource script)
        {
            this.IncludeClientResource(script);
        }

        public SecuredTask[] GetTasksPerformed()
        {
            // A derived page that returns null yields an empty array, so callers can iterate
            // without a null check.
            return this.TasksPerformed ?? new SecuredTask[0];
        }

        /// <summary>
        /// Example: page.aspx?a=1&amp;b=2 with key b and value "x y" gives page.aspx?a=1&amp;b=x+y,
        /// because Server.UrlEncode turns the space into a plus sign. A plain page.aspx gives
        /// page.aspx?b=x+y.
        /// </summary>
        public static string AddOrReplaceQueryStringParameter(string currentUrl, string key, string value)
        {
            var encodedParameter = HttpContext.Current.Server.UrlEncode(key);
            var encodedValue = HttpContext.Current.Server.UrlEncode(value);

            if (!currentUrl.Contains("?"))
            {
                return currentUrl + "?" + encodedParameter + "=" + encodedValue;
            }
            else if (currentUrl.Contains(encodedParameter + "="))
            {
                // The match covers the old value up to the next ampersand or the end of the URL.
                return Regex.Replace(currentUrl, encodedParameter + "=[^&]*", (encodedParameter + "=" + encodedValue));
            }
            else
            {
                return currentUrl + "&" + encodedParameter + "=" + encodedValue;
            }
        }

        protected virtual void IncludeLayoutClientResources()
        {
            // Modal pages get only the modal stylesheet. Every other master gets the layout
            // stylesheet plus the primary master script.
            if (this.MasterPageFile.EndsWith("Modal.Master", StringComparison.OrdinalIgnoreCase))
            {
                this.IncludeClientResource(WebResources.buildmaster.modal_css);
            }
            else
            {
                this.IncludeClientResource(WebResources.buildmaster.layout_css);
                this.IncludeClientResource(WebResources.buildmaster.primary_master_js);
            }
        }
        protected int parseQueryStringId(string paramName)
        {
            return this.parseQueryStringId(paramName, false);
        }
        protected int parseQueryStringId(string paramName, bool throwException)
        {
            int i;
            // A missing or non-numeric parameter parses to 0, so id=abc gives 0.
            i = int.TryParse(HttpContext.Current.Request.QueryString[paramName], out i) ? i : 0;
            // With throwException set, 0 and negative values are rejected, so a literal 0 is
            // treated the same as a missing value.
            if (throwException && i <= 0)
                throw new ArgumentException("Invalid ID", paramName);
            return i;
        }

        private void HereticalPageBase_PreInit(object sender, EventArgs e)
        {
            // Repointing the field first makes Controls return the page's real collection from
            // here on, so later additions go straight to the page.
            var old = this.maybeThis;
            this.maybeThis = this;

            // The master must contain a RubbishContent control, or this line throws a
            // NullReferenceException.
            this.Master.FindControl("RubbishContent").Controls.Add(old);
            this.AdditionalHeadContent.Add(
                this.Master.FindControl("RubbishContent").FindControl("AdditionalHeadContent")
            );
            this.MainContent.Add(
                this.Master.FindControl("RubbishContent").FindControl("MainContent")
            );
        }
    }
}
