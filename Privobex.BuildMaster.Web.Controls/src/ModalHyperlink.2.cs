/*
 * A hyperlink that opens its target in a modal frame. It writes the link, then a script that
 * attaches whichever modal library is present on the page. Pre-render registers the jqModal
 * resource and, on the first load only, copies named query-string parameters from the current
 * request onto NavigateUrl. The static CreateModalLink overloads all lead to the five-argument
 * form, which fills in defaults for the URL, size and load timing, so the same script can be
 * emitted for any element id.
 */
using System;
using System.Text;
using System.Web;
using System.Web.UI;
using System.Web.UI.WebControls;

namespace Privobex.BuildMaster.Web.Controls
{
    /// <summary>
    /// Standard Modal Hyperlink for BuildMaster
    /// </summary>
    [CLSCompliant( false )]
    public class ModalHyperlink : ImageTextHyperlink
    {
        /// <summary>
        /// These shared defaults are read by the instance field initializers and by the
        /// CreateModalLink overloads that take no size. A change affects instances created
        /// afterwards and every later call.
        /// </summary>
        public static int Default_ModalHeight = 450;
        public static int Default_ModalWidth = 600;
        public ModalHyperlink() : base()
        {
            // The plain link opens in a new window whenever none of the script's modal branches
            // runs.
            CssClass = "inlineButton";
            Target = "_blank";
        }
        public ModalHyperlink(string text, string navigateUrl) : this()
        {
            Text = text;
            NavigateUrl = navigateUrl;
        }
        private int _ModalHeight = ModalHyperlink.Default_ModalHeight;
        public int ModalHeight
        {
            get
            {
                return this._ModalHeight;
            }
            set
            {
                this._ModalHeight = value;
            }
        }
        private int _ModalWidth = ModalHyperlink.Default_ModalWidth;
        public int ModalWidth
        {
            get
            {
                return this._ModalWidth;
            }
            set
            {
                this._ModalWidth = value;
            }
        }
        private string _QuerystringParametersToAppend;
        public string QuerystringParametersToAppend
        {
            get { return _QuerystringParametersToAppend; }
            set { _QuerystringParametersToAppend = value; }
        }
        protected override void OnPreRender(EventArgs e)
        {
            Privobex.Web.Controls.CExtensions.IncludeClientResourceInPage(this, ClientScripting.ClientScripts.jq123.jqmodal);
            // On a postback the parameters are not appended again, because HyperLink keeps
            // NavigateUrl in view state. For example, with "a,b", NavigateUrl "Edit.aspx" and a
            // request of ?a=1&b=2, the result is Edit.aspx?a=1&b=2. The first parameter takes ?
            // and later ones take &.
            if (!this.Page.IsPostBack && !String.IsNullOrEmpty(this.QuerystringParametersToAppend))
            {
                //append querystring parameters...
                string[] parameters = this.QuerystringParametersToAppend.Split(',');
                foreach (string parameter in parameters)
                {
                    // Names are split on commas without trimming, so "a, b" looks up " b". A name
                    // that is absent from the request still appends as name= with an empty value,
                    // because UrlEncode returns null and Format writes null as empty.
                    this.NavigateUrl += String.Format(
                      "{0}{1}={2}", (this.NavigateUrl.Contains("?") ? "&" : "?"), parameter, HttpUtility.UrlEncode(this.Page.Request.QueryString[parameter])
                      );

                }
            }
            base.OnPreRender(e);
        }

        protected override void Render(HtmlTextWriter writer)
        {
            // The element and the script's selector must share the same ClientID, so the ID is
            // fixed before the base link renders.
            this.EnsureID();
            base.Render(writer);
            writer.Write(ModalHyperlink.CreateModalLink(this.ClientID, ModalHeight, ModalWidth));
        }

        public static string CreateModalLink(string elId)
        {
            // Uses no URL and the default size.
            return ModalHyperlink.CreateModalLink(elId, (string)null);
        }
        public static string CreateModalLink(string elId, string navigateUrl)
        {
            // Uses the default size.
            return ModalHyperlink.CreateModalLink(elId, navigateUrl, ModalHyperlink.Default_ModalHeight, ModalHyperlink.Default_ModalWidth);
        }
        public static string CreateModalLink(string elId, int height, int width)
        {
            // Uses no URL, so the element's own href stays in place for the Control.Modal branch.
            return ModalHyperlink.CreateModalLink(elId, (string)null, height, width);
        }

        public static string CreateModalLink(string elId, string navigateUrl, int height, int width)
        {
            // Creation is deferred to window load.
            return ModalHyperlink.CreateModalLink(elId, navigateUrl, height, width, true);
        }

        /// <summary>
        /// Builds the script text. In the browser, three branches are tried in order: Control.Modal
        /// if window.Control exists, then the jqmframe jQuery plugin, then inedobm_frameddialog.
        /// Only the first branch whose library is present runs.
        /// </summary>
        public static string CreateModalLink(string elId, string navigateUrl, int height, int width, bool createOnLoad)
        {

            StringBuilder builder = new StringBuilder();
            builder.AppendLine("<script type=\"text/javascript\">");
            builder.AppendLine("if (window.Control) {");
            // With a URL, the Control.Modal branch rewrites the element's href first. That branch
            // looks up elId without a '#', while the jQuery branches add one.
            if (!string.IsNullOrEmpty(navigateUrl))
            {
                builder.AppendLine(string.Format("$('{0}').href='{1}';", elId, navigateUrl));
            }
            // When createOnLoad is true, creation is deferred to the window load event. When it is
            // false, the modal is built as the script runs, so the element must already appear
            // above the script.
            if (createOnLoad)
                builder.AppendLine("  Event.observe(window,'load',function(){");
            builder.AppendLine("    new Control.Modal($('" + elId + "'),{");
            builder.AppendLine("      iframe: true,");
            builder.AppendLine("      overlayCloseOnClick: false,");
            builder.AppendLine("      " + string.Format("width: {0},", width));
            builder.AppendLine("      " + string.Format("height: {0},", height));
            // Invariant culture keeps the decimal point as '.', so a culture that writes 0,5
            // cannot break the object literal.
            builder.AppendLine("      " + string.Format(System.Globalization.CultureInfo.InvariantCulture, "opacity: {0}", 0.5));
            builder.AppendLine("    });");
            if (createOnLoad)
                builder.AppendLine("  });");

            builder.AppendLine("} else if (jQuery && jQuery.fn.jqmframe) {");
            builder.AppendLine("  $(function(){");
            builder.AppendLine("  "+string.Format("$('#{0}')", elId));
            builder.AppendLine("    .jqmframe({");
            builder.AppendLine("      " + string.Format("width: {0},", width));
            builder.AppendLine("      " + string.Format("height: {0},", height));
            // href is written even when navigateUrl is null, which gives href: ''.
            builder.AppendLine("      " + string.Format("href: '{0}'", navigateUrl));
            builder.AppendLine("    });");
            builder.AppendLine("  });");
            builder.AppendLine("} else if (jQuery && jQuery.fn.inedobm_frameddialog) {");
            builder.AppendLine("  $(function(){");
            builder.AppendLine("  " + string.Format("$('#{0}')", elId));
            builder.AppendLine("    .inedobm_frameddialog({");
            builder.AppendLine("      " + string.Format("width: {0},", width));
            builder.AppendLine("      " + string.Format("height: {0},", height));
            builder.AppendLine("      " + string.Format("href: '{0}'", navigateUrl));
            builder.AppendLine("    });");
            builder.AppendLine("  });");
            builder.AppendLine("}");

            builder.AppendLine("</script>");
            return builder.ToString();
        }
    }
}
