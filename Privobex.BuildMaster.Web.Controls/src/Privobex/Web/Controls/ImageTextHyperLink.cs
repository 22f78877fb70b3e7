using System;
using System.Web;
using System.Web.UI;
using Privobex.Web.Controls.SimpleHtml;

namespace Privobex.Web.Controls
{
    /// <summary>
    /// A custom hyperlink control, <see cref="ImageLocations"/> specifies whether it
    /// is just an image_ or if the text is displayed, too.
    /// </summary>
    [Undisclosed]
    public class ImageTextHyperLink : A
    {
        /// <summary>
        /// Defines the possible image/text arrangements
        /// </summary>
        public enum ImageLocations
        {
            /// <summary>
            /// Image is left of the text, and the text is written, too
            /// </summary>
            LeftWithText = 1,
            /// <summary>
            /// Just the image, no text
            /// </summary>
            NoText = 0
        }
        /// <summary>
        /// Uri of the image to use
        /// </summary>
        public string ImageUrl { get; set; }
        /// <summary>
        /// Alternate text of the image.
        /// If <see cref="ImageLocations"/> is set to NoText, this
        /// is the Text in that case.
        /// </summary>
        public virtual string AlternateText { get; set; }
        /// <summary>
        /// Text displayed next to the image, or alone when
        /// there is no image.
        /// </summary>
        public string Text { get; set; }

        /// <summary>
        /// Client-side script executed when the link is clicked.
        /// This property is actually an abstraction over an HTML
        /// attribute, onclick.
        /// </summary>
        public string OnClientClick
        {
            get
            {
                return Attributes["onclick"];
            }
            set
            {
                // Null removes the attribute instead of rendering an empty onclick.
                if (value == null)
                    Attributes.Remove("onclick");
                else
                    Attributes["onclick"] = value;
            }
        }
        /// <summary>
        /// Sets whether the parent page of where this link is hosted
        /// should be redirected to the NavigationUrl or not.
        /// This is actually just a shortcut for the OnClientClick
        /// attribute.
        /// </summary>
        public bool RedirectParentPage
        {
            get
            {
                // True whenever any onclick is set, not only the redirect script, so a custom
                // OnClientClick also reads as true.
                return !string.IsNullOrEmpty(Attributes["onclick"]);
            }
            set
            {
                if (value)
                    OnClientClick = "if (parent) parent.location = this.href;";
                else
                    OnClientClick = null;
            }
        }
        /// <summary>
        /// A copy of the href attribute, more directly exposed.
        /// </summary>
        public string NavigateUrl
        {
            get
            {
                return Href;
            }
            set
            {
                Href = value;
            }
        }
        /// <summary>
        /// Allows the tool tip to be set, adds the standard title attribute.
        /// </summary>
        public string ToolTip
        {
            get
            {
                return Attributes["title"];
            }
            set
            {
                Attributes["title"] = value;
            }
        }
        /// <summary>
        /// Defines the arrangement of the image relative to the text.
        /// </summary>
        public virtual ImageLocations ImageLocation { get; set; }

        /// <summary>
        /// Writes the image and/or text inside the anchor. With no ImageUrl only Text is written,
        /// encoded; with neither, the anchor is empty.
        /// </summary>
        protected override void WriteInnerHtml(SlimHtmlTextWriter writer)
        {
            if (!string.IsNullOrEmpty(this.ImageUrl))
            {
                // The div is opened only for LeftWithText and closed only when ImageLocation is
                // not NoText, so the two tags match only for these two enum values.
                if (this.ImageLocation == ImageLocations.LeftWithText)
                    writer.Write("<div>");
                // ImageUrl is resolved against the control's location before encoding, so
                // app-relative paths like "~/x.png" become usable src values.
                writer.Write("<img src=\"{0}\" alt=\"{1}\" style=\"vertical-align:middle;\" />", HttpUtility.HtmlAttributeEncode(this.ResolveUrl(this.ImageUrl)), HttpUtility.HtmlAttributeEncode(this.AlternateText));
                if (this.ImageLocation != ImageLocations.NoText)
                {
                    // Text is HTML-encoded here; a null Text yields an empty span next to the
                    // image.
                    writer.Write("<span style=\"vertical-align: middle; margin-left: 5px;\">" + HttpUtility.HtmlEncode(this.Text) + "</span>");
                    writer.Write("</div>");
                }
            }
            else if (!string.IsNullOrEmpty(this.Text))
            {
                writer.WriteEncodedText(this.Text);
            }
        }

        /// <summary>
        /// Child controls are not rendered; the inner HTML comes only from WriteInnerHtml through a
        /// slim writer wrapping the page writer.
        /// </summary>
        protected override void RenderChildren(HtmlTextWriter writer)
        {
            using (var sshtw = new SlimHtmlTextWriter(writer, writer.Indent))
                this.WriteInnerHtml(sshtw);
        }
    }
}
