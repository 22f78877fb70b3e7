/*
 * A timeline list item made of a title div and an inner list of child list items. Items can be
 * given at construction or added later; both paths append to the same inner list. When the control
 * initializes, its Status is added as a lowercase CSS class.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Web.UI;
using Privobex.BuildMaster.Web.Controls;
using Privobex.Web.Controls.SimpleHtml;
using Privobex.Web.Controls;

namespace Privobex.BuildMaster.Web.WebApplication.Controls
{
    internal class Timeline3Item : Li
    {
        private Div divTitle;
        private Ul ulItems;

        public Timeline3Item()
        {
            // Status defaults to NotApplicable until a caller sets it.
            this.Status = StatusType.NotApplicable;

            this.divTitle = new Div() { Class = "title" };
            this.ulItems = new Ul();
            this.Controls.Add(
                this.divTitle,
                new Div(this.ulItems) { Class = "items" }
            );
        }
        public Timeline3Item(IEnumerable<Li> items)
            : this()
        {
            if (items == null)
                throw new ArgumentNullException(nameof(items));

            // A null sequence throws. ToArray enumerates a lazy sequence once before its items are
            // added.
            this.ulItems.Controls.Add(items.ToArray());
        }
        public Timeline3Item(params Li[] items)
            : this((IEnumerable<Li>)items)
        {
        }

        public string Title
        {
            get { return this.divTitle.InnerText; }
            set
            {
                // The title is also set as a tooltip attribute, so the same text shows on hover.
                this.divTitle.InnerText = value;
                this.divTitle.Attributes["title"] = value;
            }
        }
        /// <summary>
        /// Returns only Li controls from the inner list, including any added later through
        /// AddItems.
        /// </summary>
        public IEnumerable<Li> Items => this.ulItems.Controls.OfType<Li>();
        public StatusType Status { get; set; }

        public void AddItems(IEnumerable<Li> items)
        {
            if (items == null)
                throw new ArgumentNullException(nameof(items));

            this.ulItems.Controls.Add(items.ToArray());
        }
        public void AddItems(params Li[] items)
        {
            this.AddItems((IEnumerable<Li>)items);
        }

        protected override void Initialize()
        {
            base.Initialize();

            // Status is read only here, so changing it after initialization does not change the
            // class. NotApplicable becomes "notapplicable".
            this.Classes.Add(this.Status.ToString().ToLowerInvariant());
        }
    }
}
