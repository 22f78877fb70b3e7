/*
 * Renders a sequence of items as a pick list, turning each item into a link with a title and
 * description through caller-supplied functions. ItemPickList<T> holds those functions and the
 * source, and builds its single PickList child during Initialize. The static Create helper only
 * copies its optional arguments into these properties.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Privobex.Web.Controls;
using Privobex.Web.Controls.Layout;
using Privobex.Web.Controls.SimpleHtml;

namespace Privobex.BuildMaster.Web.Controls
{
    public class ItemPickList<T> : Div
    {
        public ItemPickList()
        {
        }

        public Func<T, string> GetItemTitle { get; set; }
        public Func<T, string> GetItemDescription { get; set; }
        public Func<T, string> GetItemIconUrl { get; set; }
        public Func<T, string> GetItemNavigateUrl { get; set; }
        public Func<T, string> GetAdditionalCssClass { get; set; }
        public IEnumerable<T> ItemCollectionSource { get; set; }
        public bool NavigateParent { get; set; }

        protected override void Initialize()
        {
            // With no source, no PickList is added and the control renders as an empty div.
            if (this.ItemCollectionSource == null)
                return;

            // The title, description and navigate-URL functions are invoked without a null check,
            // so all three must be set whenever a source is. Only the CSS-class function is
            // optional.
            this.Controls.Add(
                new PickList(
                    this.ItemCollectionSource.Select(
                        s => new PickListItem(this.GetItemNavigateUrl(s), this.GetItemTitle(s), this.GetItemDescription(s))
                        {
                            Classes = { this.GetAdditionalCssClass?.Invoke(s) }
                        }
                    )
                )
            );
        }
    }

    internal static class ItemPickList
    {
        public static ItemPickList<T> Create<T>(
            IEnumerable<T> itemSource = null,
            Func<T, string> getItemTitle = null,
            Func<T, string> getItemDescription = null,
            Func<T, string> getItemNavigateUrl = null,
            Func<T, string> getAdditionalCssClass = null
        )
        {
            return new ItemPickList<T>
            {
                ItemCollectionSource = itemSource,
                GetItemTitle = getItemTitle,
                GetItemDescription = getItemDescription,
                GetItemNavigateUrl = getItemNavigateUrl,
                GetAdditionalCssClass = getAdditionalCssClass
            };
        }
    }
}
