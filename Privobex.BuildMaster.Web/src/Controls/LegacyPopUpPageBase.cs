using System;
using System.Text;
using System.Web;
using static Privobex.BuildMaster.Util;
using Privobex.BuildMaster.Web.WebApplication.Pages;
using Privobex.BuildMaster.Web.WebApplication.Resources;

namespace Privobex.BuildMaster.Web.Controls
{
    /// <summary>
    /// Denotes a reference to a page that serves as a popup (i.e. this page uses a different master page)
    /// </summary>
    public abstract class LegacyPopUpPageBase : LegacyPageBase
    {
        /// <summary>
        /// Constructs an instance of <see cref="LegacyPopUpPageBase"/>
        /// </summary>
        protected LegacyPopUpPageBase()
        {
        }

        /// <summary>
        /// Gets the render mode of this popup page.
        /// </summary>
        protected override PageRenderMode RenderMode
        {
            get
            {
                return PageRenderMode.Modal;
            }
        }

        /// <summary>
        /// Closes this popup window.
        /// </summary>
        /// <param name="refreshParentPage">Indicates whether the parent page should be refreshed.</param>
        public void CloseWindow(bool refreshParentPage)
        {
            this.CloseWindow(refreshParentPage, null);
        }
        /// <summary>
        /// Closes this popup window.
        /// </summary>
        /// <param name="refreshParentPage">Indicates whether the parent page should be refreshed.</param>
        /// <param name="functionName">The name of the parent page function to invoke.</param>
        /// <param name="args">Arguments to pass to the parent page function.</param>
        public void CloseWindow(bool refreshParentPage, string functionName, params string[] args)
        {
            this.CloseWindow(null, refreshParentPage, functionName, args);
        }
        /// <summary>
        /// Closes this popup window and redirects the parent window to the specified URL.
        /// </summary>
        /// <param name="parentPageRedirectUrl">The URL to redirect the parent page to.</param>
        public void CloseWindow(string parentPageRedirectUrl)
        {
            this.CloseWindow(parentPageRedirectUrl, false, null);
        }
        /// <summary>
        /// Closes this popup window
        /// </summary>
        /// <param name="parentPageRedirectUrl"></param>
        /// <param name="refreshParentPage"></param>
        /// <param name="functionName"></param>
        /// <param name="args"></param>
        private void CloseWindow(string parentPageRedirectUrl, bool refreshParentPage, string functionName, params string[] args)
        {
            var script = new StringBuilder();
            // Only one action is emitted: redirect wins over a function call, which wins over
            // refresh, which wins over a plain close.
            if (!string.IsNullOrEmpty(parentPageRedirectUrl))
            {
                script.AppendFormat("if (parent) parent.location = '{0}';", JavaScript.JsonEncode(parentPageRedirectUrl, true));
            }
            else if (!string.IsNullOrEmpty(functionName))
            {
                string argList = null;
                // Each argument travels URL-encoded and is decoded by decodeURIComponent on the client; "+"
                // becomes "%20" because decodeURIComponent does not turn "+" into a space.
                foreach (string arg in args)
                {
                    if (!string.IsNullOrEmpty(argList))
                        argList += ",";

                    if (arg == null)
                        argList += "null";//if no arg is passed in, the javascript null
                    else
                        argList += "decodeURIComponent('" + HttpUtility.UrlEncode(arg).Replace("+", "%20") + "')";
                }

                // The function name is written into the script as given, so it must be a valid
                // member name on the parent window.
                script.AppendFormat("if (parent && parent.{0})", functionName);
                script.AppendFormat("{{");
                script.AppendFormat("  try {{ parent.{0} ({1}); }}  catch(e) {{ }}", functionName, argList);//having possible COMM errors, especially when deleting Environments
                script.AppendFormat("}}");
            }
            else if (refreshParentPage)
            {
                script.Append("parent.location.reload(true);");
            }
            else
            {
                // Closes the parent's dialog for this iframe, matched by window name, when the
                // dialog plugin is present, and falls back to window.close() when the parent has
                // no jQuery.
                script.Append("if (parent.jQuery) {    " +
                    "if (parent.jQuery.fn.inedojq_frameddialog) { " +
                    "    parent.jQuery('iframe[name=\"' + window.name + '\"]').dialog('close');" +
                    "  }" +
                    "} " +
                    "else { window.close(); } ");
            }

            this.AddClientOnLoadScript(script.ToString());
        }
        /// <summary>
        /// Registers a client script block for this child form (FOR INTERNAL USE).
        /// </summary>
        /// <param name="script"></param>
        private void AddClientOnLoadScript(string script)
        {
            // A new GUID key on each call keeps several scripts registered in one request from
            // replacing each other; each runs on document ready.
            this.ClientScript.RegisterClientScriptBlock(this.GetType(), Guid.NewGuid().ToString(), "$(function() {" + script + "});", true);
        }
    }
}
