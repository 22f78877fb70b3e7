using System.Web.UI;
using Privobex.BuildMaster.Web.Controls;
using Privobex.Web.Controls;
using Privobex.Web.Controls.ButtonLinks;
using SimpleHtml = Privobex.Web.Controls.SimpleHtml;

namespace Privobex.BuildMaster.Web.WebApplication.Controls
{
    /// <summary>
    /// The hyper-link box is essentially a ButtonLink with a <h2> tag and a <div> inside.
    /// </summary>
    internal sealed class HyperLinkBox : ButtonLink
    {
        /// <summary>
        /// Automatically wrapped inside an <h2>
        /// </summary>
        public string Title { get; set; }
        public string SubTitle { get; set; }

        public HyperLinkBox()
        {
            // Replaces any class set earlier; a class assigned after construction overrides this
            // style.
            this.Attributes["class"] = "hyperlink-box";
        }

        protected override void Initialize()
        {
            // Null Title or SubTitle render as empty elements, so the heading and subtitle markup
            // is always present.
            Controls.Add(
                new SimpleHtml.H2(this.Title ?? ""),
                new SimpleHtml.Div(this.SubTitle ?? "") { Class = "subH2" }
            );
        }
    }
}
