/*
 * Renders a button made of a main link, a "More Options" link and a list of extra links, then runs
 * an inline script that applies the inedobm_splitbutton jQuery plugin to the control's client id.
 * OnPreRender adds the plugin's script resource before Render writes the markup and the script
 * that calls it. The page fills SubItems through the collection's Add overloads, and each call
 * creates an immutable ButtonTarget that Render turns into one list item.
 */
using System;
using System.Collections.Generic;
using System.Web.UI;
using System.Web.UI.WebControls;
using Privobex.BuildMaster.Proxies;
using Privobex.BuildMaster.Web;

namespace Privobex.BuildMaster.Web.Controls
{
    public class SplitButton : WebControl, ITextControl
    {
        public SplitButton()
        {
            // Created here so SubItems is never null. Its constructor is internal, so pages can
            // only fill it, not replace it.
            this.SubItems = new TargetLinkCollection();
        }
        public string Text { get; set; }
        public string NavigateUrl { get; set; }
        public string ImageUrl { get; set; }
        public TargetLinkCollection SubItems { get; private set; }
        protected override void OnPreRender(EventArgs e)
        {
            // Added during pre-render so that the plugin is on the page before the inline script
            // written by Render calls it.
            Privobex.Web.Controls.CExtensions.IncludeClientResourceInPage(this, ClientScripting.ClientScripts.jq161.inedobm_splitbutton);
            base.OnPreRender(e);
        }
        protected override void Render(HtmlTextWriter writer)
        {
            // Ensures a stable ClientID, which is used both as the outer div's id and as the
            // jQuery selector in the script.
            this.EnsureID();

            writer.AddAttribute(HtmlTextWriterAttribute.Id, this.ClientID);
            writer.AddAttribute(HtmlTextWriterAttribute.Class, "splitbutton");
            writer.RenderBeginTag(HtmlTextWriterTag.Div);

            writer.AddAttribute(HtmlTextWriterAttribute.Class, "splitbutton-main-button");
            writer.RenderBeginTag(HtmlTextWriterTag.Div);

            // The main NavigateUrl is written as given, while sub-item URLs go through ResolveUrl,
            // so "~/" paths are resolved only for sub-items.
            writer.AddAttribute(HtmlTextWriterAttribute.Href, this.NavigateUrl);
            writer.AddAttribute(HtmlTextWriterAttribute.Class, "splitbutton-main-button-text");
            writer.RenderBeginTag(HtmlTextWriterTag.A);
            // The image is written inside the link, before the text, and only when an image URL is
            // set.
            if (this.ImageUrl != null)
                new Image { ImageUrl = this.ImageUrl }.RenderControl(writer);
            writer.WriteEncodedText(this.Text);
            writer.RenderEndTag();

            writer.AddAttribute(HtmlTextWriterAttribute.Href, "#");
            writer.RenderBeginTag(HtmlTextWriterTag.A);
            writer.WriteEncodedText("More Options");
            writer.RenderEndTag();

            // Closes the main-button div, so the sub-items div becomes its sibling inside the
            // outer splitbutton div.
            writer.RenderEndTag();

            writer.AddAttribute(HtmlTextWriterAttribute.Class, "splitbutton-sub-items");
            writer.RenderBeginTag(HtmlTextWriterTag.Div);
            writer.RenderBeginTag(HtmlTextWriterTag.Ul);

            foreach (var subItem in this.SubItems)
            {
                writer.RenderBeginTag(HtmlTextWriterTag.Li);

                writer.AddAttribute(HtmlTextWriterAttribute.Href, this.ResolveUrl(subItem.NavigateUrl));
                writer.RenderBeginTag(HtmlTextWriterTag.A);
                if (subItem.ImageUrl != null)
                    new Image { ImageUrl = subItem.ImageUrl }.RenderControl(writer);
                writer.WriteEncodedText(subItem.Text);
                writer.RenderEndTag();

                writer.RenderEndTag();
            }

            // Closes the list, the sub-items div and the outer splitbutton div, in that order.
            writer.RenderEndTag();
            writer.RenderEndTag();
            writer.RenderEndTag();

            writer.AddAttribute(HtmlTextWriterAttribute.Type, "text/javascript");
            writer.RenderBeginTag(HtmlTextWriterTag.Script);
            writer.WriteLine("$('#" + this.ClientID + "').inedobm_splitbutton({");
            // Passes the same main URL to the plugin as its primaryUrl option.
            writer.WriteLine("primaryUrl: \"{0}\"", this.NavigateUrl);
            writer.WriteLine("});");
            writer.RenderEndTag();
        }

        /// <summary>
        /// A list of ButtonTarget whose Add overloads build each item from strings, since
        /// ButtonTarget has no public constructor.
        /// </summary>
        [Serializable]
        public sealed class TargetLinkCollection : List<ButtonTarget>
        {
            internal TargetLinkCollection()
            {
            }

            public void Add(string text, string navigateUrl)
            {
                this.Add(new ButtonTarget(text, navigateUrl));
            }
            public void Add(string text, string navigateUrl, string imageUrl)
            {
                this.Add(new ButtonTarget(text, navigateUrl, imageUrl));
            }
        }
        /// <summary>
        /// An immutable link entry. The two-argument constructor passes a null image URL, so Render
        /// draws no image for that item.
        /// </summary>
        [Serializable]
        public sealed class ButtonTarget
        {
            internal ButtonTarget(string text, string navigateUrl)
                : this(text, navigateUrl, null)
            {
            }
            internal ButtonTarget(string text, string navigateUrl, string imageUrl)
            {
                this.Text = text;
                this.NavigateUrl = navigateUrl;
                this.ImageUrl = imageUrl;
            }

            public string Text { get; private set; }
            public string NavigateUrl { get; private set; }
            public string ImageUrl { get; private set; }
        }
    }
}
