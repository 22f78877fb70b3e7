/*
 * Renders pipeline stages as a timeline of item boxes laid out in rows, with a separator row
 * between rows and an optional separator icon after each item. Timeline4 owns a container div that
 * holds row divs. Add appends each item to the current row, makes the previous item's separator
 * visible and starts new rows as the count grows, so items must be added in display order. Each
 * nested Timeline4Item has a title, an optional list of entries and a separator image whose icon
 * and tooltip show how the next stage is reached. Rendering and child enumeration pass through to
 * the container div.
 */
using System.Collections.Generic;
using System.Linq;
using Privobex.BuildMaster.Pipelines;
using Privobex.BuildMaster.Web.Controls;
using Privobex.Serialization;
using Privobex.Web;
using Privobex.Web.Controls;
using Privobex.Web.Controls.SimpleHtml;
using System.Web.UI;

namespace Privobex.BuildMaster.Web.WebApplication.Pages.Pipelines
{
    internal class Timeline4 : ISimpleControl, ISimpleControlContainer, IMandatoryClientIdPolicyContainer
    {
        /// <summary>
        /// The row width after the first wrap; Add lets the first row hold up to six items before
        /// it wraps.
        /// </summary>
        private const int itemsPerRow = 5;

        private Div divContainer;
        /// <summary>
        /// The last row div in divContainer; new items are always added to this row.
        /// </summary>
        private Div divCurrentRow;
        private string customClass;
        private List<Timeline4Item> items = new List<Timeline4Item>();

        public Timeline4()
        {
            this.divContainer = new Div { Class = "timeline4" };
            this.divCurrentRow = new Div();
            this.divContainer.Controls.Add(this.divCurrentRow);
        }

        /// <summary>
        /// Layout trace: items 1 to 6 share one row, classed 'row _1' to 'row _6'. The 7th item
        /// relabels that row 'row _X', moves the 6th item into a new row after a separator and then
        /// adds the 7th, which gives rows of 5 and 2. Later rows start at counts 11, 16, 21 (count
        /// % 5 == 1), so the second row holds items 6 to 10. A count of 6 also meets % 5 == 1, but
        /// the first branch catches it and keeps a single row of six.
        /// </summary>
        public void Add(Timeline4Item item)
        {
            // Only the item before the new one gets a separator, so the item most recently added
            // shows none.
            if (this.items.Any())
                this.items.Last().ShowSeparator = true;

            this.items.Add(item);

            int itemCount = this.items.Count;
            if (itemCount <= 6)
            {
                this.divCurrentRow.Class = "row _" + (itemCount);
            }
            else if (itemCount % itemsPerRow == 1 || itemCount == 7)
            {
                Control controlToMove = null;
                if (itemCount == 7)
                {
                    this.divCurrentRow.Class = "row _X";
                    // The row's last control is the host wrapping the 6th item, because every item
                    // is added through its own SimpleControlHost.
                    controlToMove = this.divCurrentRow.Controls[this.divCurrentRow.Controls.Count - 1];
                    this.divCurrentRow.Controls.Remove(controlToMove);
                }

                this.divContainer.Controls.Add(
                    new Div(new Div { Class = "line left" }, new Div { Class = "line middle" }, new Div { Class = "line right" })
                    {
                        Class = "row-separator"
                    }
                );

                this.divCurrentRow = new Div { Class = "row _X" };
                if (controlToMove != null)
                    this.divCurrentRow.Controls.Add(controlToMove);

                this.divContainer.Controls.Add(this.divCurrentRow);
            }

            this.divCurrentRow.Controls.Add(new SimpleControlHost(item));
        }

        /// <summary>
        /// Only one custom class is kept: the old one is removed before the new one is added, and a
        /// null or whitespace value adds nothing, so setting null clears it.
        /// </summary>
        public string CustomClass
        {
            get
            {
                return this.customClass;
            }
            set
            {
                if (!string.IsNullOrWhiteSpace(this.customClass))
                    this.divContainer.Classes.Remove(this.customClass);

                this.customClass = value;

                if (!string.IsNullOrWhiteSpace(this.customClass))
                    this.divContainer.Classes.Add(this.customClass);
            }
        }

        /// <summary>
        /// The client id is passed through to the container div, which is the element actually
        /// written.
        /// </summary>
        string IMandatoryClientIdPolicyContainer.ID
        {
            get => this.divContainer.ID;
            set => this.divContainer.ID = value;
        }

        bool? IMandatoryClientIdPolicyContainer.IsIdRequired => this.divContainer.IsIdRequired;

        IEnumerable<ISimpleControl> ISimpleControlContainer.GetChildControls()
        {
            return this.divContainer.GetChildControls();
        }

        void ISimpleControl.WriteHtml(SlimHtmlTextWriter writer)
        {
            this.divContainer.WriteHtml(writer);
        }

        public class Timeline4Item : SimpleVirtualCompositeControl
        {
            public const string IconUrlFastForward = "/Resources/Images/pipelines/fast-forward.svg";
            public const string IconUrlGrayPlayButton = "/Resources/Images/pipelines/gray-play-button.svg";
            public const string IconUrlGreenPlayButton = "/Resources/Images/pipelines/green-play-button.svg";
            public const string IconUrlCheck = "/Resources/Images/pipelines/check.svg";
            public const string IconUrlNoEntry = "/Resources/Images/pipelines/red-no-entry.svg";
            public const string IconUrlLoading = "/Resources/Images/pipelines/status-loading.gif";
            public const string IconUrlGrayClock = "/Resources/Images/pipelines/gray-clock.svg";
            public const string IconUrlPurpleClock = "/Resources/Images/pipelines/purple-clock.svg";

            private Div divItem;
            private Div divTitle;
            private Ul ulItems;
            private Div divSeparator;
            private Img imgSeparator;
            private string customClass;
            private StatusType status;

            /// <summary>
            /// Starts as an 'item empty' box with a hidden list and a hidden separator; Add removes
            /// 'empty' and shows the list once it has an entry.
            /// </summary>
            public Timeline4Item()
            {
                this.ulItems = new Ul { Visible = false };
                this.divTitle = new Div { Class = "title" };
                this.divItem = new Div(this.divTitle, this.ulItems)
                {
                    Class = "item empty"
                };

                this.Controls.Add(this.divItem);

                this.imgSeparator = new Img { Visible = false };
                this.divSeparator = new Div(this.imgSeparator)
                {
                    Class = "item-separator",
                    Visible = false
                };

                this.Controls.Add(this.divSeparator);
            }
            public Timeline4Item(Pipeline pipeline, PipelineStage stage)
                : this()
            {
                this.Title.InnerText = stage.Name;

                // Manual promotion shows the gray play button. Automatic promotion shows the gray
                // clock when the next stage's gate has deployment windows, and fast-forward
                // otherwise. A null pipeline or a missing next stage makes the ?? false fallback
                // choose fast-forward.
                if (stage.AutoPromote)
                {
                    if (pipeline?.TryGetNextStage(stage)?.Gate.DeploymentWindows.Any() ?? false)
                    {
                        this.SeparatorImageSrc = IconUrlGrayClock;
                        this.SeparatorImageTitle = "Await Deployment Windows";
                    }
                    else
                    {
                        this.SeparatorImageSrc = IconUrlFastForward;
                        this.SeparatorImageTitle = "Automatically Promote";
                    }
                }
                else
                {
                    this.SeparatorImageSrc = IconUrlGrayPlayButton;
                    this.SeparatorImageTitle = "Manually Promote";
                }
            }
            public Timeline4Item(ISimpleControl titleContent, params Li[] items)
                : this()
            {
                this.divTitle.Controls.Add(new SimpleControlHost(titleContent));

                // A null items array leaves only the title, and the box keeps its 'empty' class.
                if (items == null)
                    return;

                foreach (var item in items)
                    this.Add(item);
            }

            public void Add(Li li)
            {
                this.divItem.Classes.Remove("empty");

                this.ulItems.Visible = true;
                this.ulItems.Controls.Add(li);
                // The list class follows the entry count: '_1' for one entry, '_2' for two, and
                // '_X' for three or more.
                int count = this.ulItems.Controls.Count;
                if (count == 1)
                {
                    this.ulItems.Class = "_1";
                }
                else if (count == 2)
                {
                    this.ulItems.Class = "_2";
                }
                else if (count > 2)
                {
                    this.ulItems.Class = "_X";
                }
            }

            public Div Title => this.divTitle;
            /// <summary>
            /// Timeline4.Add sets this when a later item is appended. It shows or hides the whole
            /// separator div, while the image inside is shown only when it also has a non-empty
            /// source.
            /// </summary>
            public bool ShowSeparator
            {
                get
                {
                    return this.divSeparator.Visible;
                }
                set
                {
                    this.divSeparator.Visible = value;
                }
            }
            public string SeparatorImageSrc
            {
                get
                {
                    return this.imgSeparator.Src;
                }
                set
                {
                    this.imgSeparator.Src = value;
                    // A null or empty source hides only the image and leaves the separator div's
                    // visibility as it was.
                    this.imgSeparator.Visible = !string.IsNullOrEmpty(value);
                }
            }
            public string SeparatorImageTitle
            {
                get
                {
                    return this.imgSeparator.Attributes["title"];
                }
                set
                {
                    this.imgSeparator.Attributes["title"] = value;
                }
            }
            public string CustomClass
            {
                get
                {
                    return this.customClass;
                }
                set
                {
                    if (!string.IsNullOrWhiteSpace(this.customClass))
                        this.divItem.Classes.Remove(this.customClass);

                    this.customClass = value;

                    if (!string.IsNullOrWhiteSpace(this.customClass))
                        this.divItem.Classes.Add(this.customClass);
                }
            }
            public StatusType Status
            {
                get
                {
                    return this.status;
                }
                set
                {
                    // The class named after the old status in lower case is removed before the new
                    // one is added, so the item carries its current status as a class instead of
                    // gathering earlier ones.
                    this.divItem.Classes.Remove(this.status.ToString().ToLower());
                    this.status = value;
                    this.divItem.Classes.Add(this.status.ToString().ToLower());
                }
            }
        }
    }
}
