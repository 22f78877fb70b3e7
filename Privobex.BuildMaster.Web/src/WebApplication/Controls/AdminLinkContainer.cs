/*
 * Renders a group of admin links as a div of class admin-link-container. It holds a heading div
 * with the category as an H2, then a content div wrapping whatever content is passed, and it
 * registers the stylesheet for that layout.
 */
using System.Collections.Generic;
using Privobex.Web.ClientResources;
using Privobex.Web.Controls.SimpleHtml;

namespace Privobex.BuildMaster.Web.WebApplication.Controls
{
    internal sealed class AdminLinkContainer : Div
    {
        public AdminLinkContainer(string category, params object[] content)
            : base(
            new Div(
                new H2(category)
            )
            {
                Class = "heading"
            },
            new Div(
                content
            )
            {
                Class = "content"
            }
        )
        {
            this.Class = "admin-link-container";
            this.IsIdRequired = false;
        }

        protected override IEnumerable<ClientResource> GetClientResources()
        {
            return new[] { new StylesheetResource("/Resources/StyleSheets/AdminLinkContainer.css") };
        }
    }
}
