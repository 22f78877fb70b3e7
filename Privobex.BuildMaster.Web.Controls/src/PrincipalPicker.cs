/*
 * A hidden field that stores principal names as its value and renders an inline script calling
 * PrincipalPicker.Initialize, backed by the principalpicker script and the select2 resource. The
 * JSON options carry a data URL for FindPrincipals and a request-delegate URL for PrincipalIcon.
 * They also carry the type filter as an integer, the jQuery selector, the multiple-selection flag
 * and the directory id. SelectedPrincipals reads and writes the value as a comma-separated list,
 * while SelectedPrincipal exposes it raw with empty mapped to null.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Privobex.BuildMaster.Extensibility.UserDirectories;
using Privobex.BuildMaster.Web.Security;
using Privobex.BuildMaster.Web.UserDirectories;
using Privobex.Extensibility.Recipes;
using Privobex.Extensibility.UserDirectories;
using static Privobex.PrivobexLib.Util;
using Privobex.Serialization;
using Privobex.Web;
using Privobex.Web.ClientResources;
using Privobex.Web.Controls;
using Privobex.Web.Handlers;

namespace Privobex.BuildMaster.Web.Controls
{
    public sealed partial class PrincipalPicker : SimpleHiddenField, IMandatoryClientIdPolicyContainer
    {
        bool? IMandatoryClientIdPolicyContainer.IsIdRequired => true;

        public PrincipalPickerFilter PrincipalTypeFilter { get; set; } = PrincipalPickerFilter.Any;
        public int DirectoryId { get; set; }
        public bool AllowMultiple { get; set; }

        public string SelectedPrincipal
        {
            get { return (string)this.Value.NullIf(string.Empty); }
            set { this.Value = value; }
        }

        /// <summary>
        /// Hidden from designers and IntelliSense; when true, the script's selector is built from
        /// the server-side ID instead of ClientID.
        /// </summary>
        [Undisclosed]
        [System.ComponentModel.Browsable(false)]
        [System.ComponentModel.EditorBrowsable(System.ComponentModel.EditorBrowsableState.Never)]
        public bool UseIDInsteadOfClientIDForJQuerySelector { get; set; }

        public IEnumerable<string> SelectedPrincipals
        {
            // Empty entries are dropped, so a value of a,,b yields a and b, and an empty value
            // yields no items.
            get { return this.Value.Split(new[] { ',' }, StringSplitOptions.RemoveEmptyEntries); }
            // Assigning null stores an empty string, clearing the selection.
            set { this.Value = string.Join(",", value ?? Enumerable.Empty<string>()); }
        }

        protected override System.Collections.Generic.IEnumerable<ClientResource> GetClientResources()
        {
            yield return new JavascriptResource("/resources/jquery/principalpicker.js?", PrivobexLibWebCR.select2);
        }

        /// <summary>
        /// Wraps the ASP.NET writer so the classic render path produces the same markup as
        /// WriteHtml.
        /// </summary>
        protected override void Render(System.Web.UI.HtmlTextWriter writer)
        {
            using (var sw = new SlimHtmlTextWriter(writer))
            {
                this.WriteHtml(sw);
            }
        }

        public override void WriteHtml(SlimHtmlTextWriter writer)
        {
            // An invisible picker writes neither the hidden field nor the script.
            if (!this.Visible)
                return;

            base.WriteHtml(writer);

            writer.Write("<script type=\"text/javascript\">");
            // Initialization waits for jQuery's document-ready callback, so the hidden field
            // written above exists when the selector runs.
            writer.Write("$(function(){");
            writer.Write("PrincipalPicker.Initialize(");
            JavaScript.WriteJson(writer, new
            {
                url = DynamicHttpHandling.GetJavascriptDataUrl((Func<string, int, int, object>)FindPrincipals),
                iconUrl = DynamicHttpHandling.GetProcessRequestDelegateUrl((Action<System.Web.HttpContext>)PrincipalIcon),
                typeFilter = (int)this.PrincipalTypeFilter,
                selector = "#" + (this.UseIDInsteadOfClientIDForJQuerySelector ? this.ID : this.ClientID),
                allowMultiple = this.AllowMultiple,
                directoryId = this.DirectoryId
            });
            writer.Write(");");
            writer.Write("});");
            writer.Write("</script>");
        }

        /// <summary>
        /// Answers icon requests by redirecting to a group or user icon, and throws
        /// SecurityException when no web user context is available. A missing or unparsable
        /// directoryId becomes 0, which selects the current user's directory; any other id goes to
        /// Factory.CreateUserDirectory. Anything that is not a group, including a null lookup
        /// result, gets the user icon.
        /// </summary>
        [AjaxMethod]
        private static void PrincipalIcon(System.Web.HttpContext context)
        {
            if (!WebUserContext.IsAvailable)
                throw new System.Security.SecurityException();

            var name = context.Request.QueryString["name"];

            var directoryId = context.Request.QueryString["directoryId"].ParseInt() ?? 0;

            UserDirectory directory = directoryId == 0 ? WebUserContext.CurrentUserDirectory : Factory.CreateUserDirectory(directoryId);

            var principal = directory.TryGetPrincipal(name);

            string approximatedPath;
            if (principal is IUserDirectoryGroup)
            {
                approximatedPath = "/resources/images/icons/principal-g.svg";
            }
            else
            {
                approximatedPath = "/resources/images/icons/principal-u.svg";
            }

            context.Response.Redirect(approximatedPath);
        }
    }
}
