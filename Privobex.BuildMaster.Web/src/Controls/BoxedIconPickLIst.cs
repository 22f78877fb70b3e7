/*
 * Shows extension components as a pick list of boxes. Each item becomes a link holding a logo
 * image and a title. The item's description becomes the link's tooltip. A trailing div with
 * "clear: left" follows the boxes.
 */
using System.Web.UI;
using Privobex.BuildMaster.Configuration;
using Privobex.Extensibility;
using Privobex.Web.Controls.SimpleHtml;

namespace Privobex.BuildMaster.Web.Controls
{
    internal sealed class BoxedIconPickList : ItemPickList<ExtensionComponent>
    {
        public BoxedIconPickList()
        {
            // The logo URL is the integration base URL with the component's relative logo path
            // appended directly.
            this.GetItemIconUrl = c => CoreExConfig.IntegrationUrl + c.ExtensionLogoRelativeUrl;
            this.GetItemTitle = c => c.Name;
            this.GetItemDescription = c => c.Description;
        }

        protected override void Initialize()
        {
            // With no source, no controls are added, not even the trailing clearing div.
            if (this.ItemCollectionSource == null)
                return;

            foreach (var item in this.ItemCollectionSource)
                this.Controls.Add(CreateBoxedIcon(item));

            this.Controls.Add(new Div { Style = "clear: left;" });
        }
        
        private A CreateBoxedIcon(ExtensionComponent item)
        {
            // Without GetAdditionalCssClass the class ends in a bare trailing space. With
            // NavigateParent the link targets "_top"; otherwise the target is empty.
            var a = new A
            {
                Class = "bmBoxedIconPickList-item " + (this.GetAdditionalCssClass != null ? this.GetAdditionalCssClass(item) : ""),
                Href = this.GetItemNavigateUrl(item),
                Target = this.NavigateParent ? "_top" : "",
                Controls =
                {
                    new Img { Class = "bmBoxedIconPickList-logo", Src = this.GetItemIconUrl(item) },
                    new Div { Class = "bmBoxedIconPickList-title", InnerHtml = this.GetItemTitle(item) }
                }
            };

            a.Attributes.Add("title", this.GetItemDescription(item));

            return a;
        }
    }
}
