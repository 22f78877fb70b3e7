/*
 * Renders a horizontal timeline as a div of item divs. Timeline2 gives each of its TimelineItem2
 * children an equal percentage width and appends an hr, or hides itself when it has no items. Each
 * TimelineItem2, when initialized, puts a 32-pixel status image and a title ahead of its own
 * content. Both are links when the item is enabled and has an Href, and spans otherwise. When
 * OpenModal is also set, both get one onclick script built from the modal settings, which opens
 * the href in a framed dialog.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Web.UI;
using Privobex.Web.Controls;
using Privobex.Web.Controls.SimpleHtml;

namespace Privobex.BuildMaster.Web.Controls
{
    [Undisclosed]
    public sealed class Timeline2 : Privobex.Web.Controls.SimpleHtml.Div
    {
        public Timeline2(params TimelineItem2[] timelineItems)
            : base(timelineItems)
        {
            this.Class  ="timeline2";
        }

        protected override void Initialize()
        {
            // With no items the whole timeline is hidden, and neither widths nor the hr are added.
            if (!this.TimelineItems.Any())
            {
                this.Visible = false;
                return;
            }

            // Integer division truncates. Three items get 33% each, for 99% in total, and more
            // than 100 items would each get 0%.
            var width = 100/this.TimelineItems.Count();

            foreach (var item in this.TimelineItems)
            {
                // The width is appended to any style already on the item rather than replacing it.
                item.Style += $"width: {width}%;";
            }

            // The hr is added after the items, so it is the last child.
            this.Controls.Add(new Privobex.Web.Controls.SimpleHtml.Element("hr"));
        }

        public IEnumerable<TimelineItem2> TimelineItems
        {
            // Only direct children of type TimelineItem2 count, so other content in the timeline
            // affects neither the widths nor the empty check.
            get { return this.Controls.OfType<TimelineItem2>(); }
        }
    }

    [Undisclosed]
    public sealed class TimelineItem2 : Privobex.Web.Controls.SimpleHtml.Div
    {
        public TimelineItem2(params object[] content) :base (content)
        {
            this.Class = "timelineitem2";
            this.Status = StatusType.NotApplicable;
            this.Enabled = true;

            ControlDefaulter.InitializeControl(this);
        }

        public StatusType Status { get; set; }
        public string Title { get; set; }
        public string Href { get; set; }
        public bool Enabled { get; set; }

        public bool OpenModal { get; set; }
        public int ModalWidth { get; set; }
        public int ModalHeight { get; set; }

        public bool Resizable { get; set; }
        public bool RefreshOnClose { get; set; }
        public string RedirectToOnClose { get; set; }

        [CLSCompliant(false)]
        public PartialRenderDirective UpdateOnClose { get; set; }

        protected override void Initialize()
        {
            Privobex.Web.Controls.SimpleHtml.Element img;
            if (this.Enabled && this.Href != null)
            {
                // The status image is wrapped in an anchor only when the item is clickable, so a
                // disabled item shows the same image without a link.
                img = new A(new StatusImg { Status = this.Status, Size = 32, Class = "timeline-img", })
                {
                    Href = this.Href
                };
            }
            else
            {
                img = new Privobex.Web.Controls.SimpleHtml.Span(new StatusImg { Status = this.Status, Size = 32, Class = "timeline-img", });
            }

            // The image is inserted at index 0 and the label at index 1, so both come before
            // whatever content was passed to the constructor.
            this.Controls.AddAt(0, img);

            string onclick = null;
            // The script is built only for an enabled item with an Href that asks for a modal; in
            // every other case onclick stays null.
            if (this.Enabled && this.OpenModal && this.Href != null)
            {
                onclick = BuildOnClickAttribute(this.Href, this.ModalWidth, this.ModalHeight, this.Resizable, this.RefreshOnClose, this.RedirectToOnClose, this.UpdateOnClose);
            }

            if (onclick != null)
            {
                img.Attributes["onclick"] = onclick;
            }

            Privobex.Web.Controls.SimpleHtml.Element label;
            if (this.Enabled && this.Href != null)
            {
                label = new A(this.Title ?? "") { Class = "timeline-title", Href = this.Href };
                // The label carries the same onclick as the image, so clicking either opens the
                // same dialog.
                label.Attributes.Add("onclick", onclick);
            }
            else
            {
                label = new Privobex.Web.Controls.SimpleHtml.Span(this.Title ?? "")
                {
                    Class = "timeline-title",
                };
            }

            this.Controls.AddAt(1, label);
        }
        /// <summary>
        /// Builds a JavaScript object literal of dialog options. For example, Resizable false,
        /// RefreshOnClose true and ModalWidth 600 give {resizable: false,refreshOnClose:
        /// true,width:600}, since ToLower turns the .NET booleans into JavaScript ones.
        /// </summary>
        private static string BuildOnClickAttribute(ModalHyperLink link)
        {
            var sb = new StringBuilder();
            sb.Append("{");
            sb.AppendFormat("resizable: {0}", link.Resizable.ToString().ToLower());
            sb.AppendFormat(",refreshOnClose: {0}", link.RefreshOnClose.ToString().ToLower());
            if (!string.IsNullOrEmpty(link.RedirectToOnClose))
            {
                sb.AppendFormat(",redirectToOnClose: '{0}'", link.RedirectToOnClose.ToString());
            }

            if (link.UpdateOnClose != null)
            {
                // The selector and data are JavaScript-string encoded and then HTML encoded,
                // because the script ends up inside an HTML attribute.
                sb.AppendFormat(",partialrender:{{selector:'{0}',headerArgs:'{1}'}}", System.Web.HttpUtility.HtmlEncode(System.Web.HttpUtility.JavaScriptStringEncode(link.UpdateOnClose.GetSelector())), System.Web.HttpUtility.HtmlEncode(System.Web.HttpUtility.JavaScriptStringEncode(link.UpdateOnClose.Data)));
            }

            // A width or height of zero or less is left out of the options entirely.
            if (link.ModalWidth > 0)
            {
                sb.AppendFormat(",width:{0}", link.ModalWidth);
            }

            if (link.ModalHeight > 0)
            {
                sb.AppendFormat(",height:{0}", link.ModalHeight);
            }

            sb.Append("}");

            // The trailing return false stops the anchor from navigating, and this.href reads the
            // clicked anchor's own href.
            return string.Format("$.inedojq_frameddialog(this.href,{0});return false;", sb.ToString());
        }
        /// <summary>
        /// Copies only the values that were supplied onto a ModalHyperLink; a null leaves that
        /// property as the ModalHyperLink sets it.
        /// </summary>
        private static string BuildOnClickAttribute(
            string href,
            int? modalWidth = null,
            int? modalHeight = null,
            bool? resizable = null,
            bool? refreshOnClose = null,
            string redirectToOnClose = null,
            PartialRenderDirective updateOnClose = null)
        {
            // An empty href throws here as well as a null one, so an item with Href set to "" and
            // OpenModal on fails during initialization.
            if (string.IsNullOrEmpty(href))
                throw new ArgumentNullException("href");

            var link = new ModalHyperLink { Href = href };

            if (modalWidth != null)
                link.ModalWidth = modalWidth.Value;

            if (modalHeight != null)
                link.ModalHeight = modalHeight.Value;

            if (resizable != null)
                link.Resizable = resizable.Value;

            if (refreshOnClose != null)
                link.RefreshOnClose = refreshOnClose.Value;

            if (!string.IsNullOrEmpty(redirectToOnClose))
                link.RedirectToOnClose = redirectToOnClose;

            if (updateOnClose != null)
                link.UpdateOnClose = updateOnClose;

            return BuildOnClickAttribute(link);
        }
    }
}
