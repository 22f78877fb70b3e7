/*
 * Renders a list of timeline items whose CSS classes reflect the item count and triangle setting.
 * A script makes each list item clickable as a whole, delegating to its single link.
 */
using System.Collections.Generic;
using System.Linq;
using Privobex.Web.Controls;
using Privobex.Web.Controls.SimpleHtml;

namespace Privobex.BuildMaster.Web.WebApplication.Controls
{
    internal class Timeline3 : Ul
    {
        public Timeline3()
        {
            // The script selects items via this ID, so it must match the rendered element.
            this.ID = "timeline3";
        }
        public Timeline3(IEnumerable<Timeline3Item> items)
            : this()
        {
            if (items == null) throw new System.ArgumentNullException("items");

            this.Controls.Add(items.ToArray());
        }

        public bool DisplayTriangles { get; set; } = true;
        public IEnumerable<Timeline3Item> Items => this.Controls.OfType<Timeline3Item>();

        public void AddItems(IEnumerable<Timeline3Item> items)
        {
            if (items == null) throw new System.ArgumentNullException("items");
            this.Controls.Add(items.ToArray());
        }
        /// <summary>
        /// Forwards to the IEnumerable overload, which rejects a null array.
        /// </summary>
        public void AddItems(params Timeline3Item[] items)
        {
            this.AddItems((IEnumerable<Timeline3Item>)items);
        }

        protected sealed override void Initialize()
        {
            base.Initialize();

            // Items are counted before the script control is added, so only Timeline3Item children
            // count.
            var count = this.Items.Count();

            this.Classes.Add("timeline3");
            if (!this.DisplayTriangles)
                this.Classes.Add("no-triangles");

            // Counts up to six give "e0" to "e6"; seven or more give "ex". Four items, for
            // example, give "e4".
            this.Classes.Add("e" + (count > 6 ? "x" : count.ToString()));

            // List items with exactly one link become clickable as a whole. The link's onclick is
            // saved and replaced with "return false;". A click on the item runs the saved handler
            // with the link as "this". If that handler exists and returns a falsy value,
            // navigation stops; otherwise the browser goes to the link's href.
            this.Controls.Add(
                new RenderJQueryDocReadyDelegator(w =>
                {
                    w.WriteLine("$('#{0} > li').each(function(){{", this.ID);
                    w.WriteLine(" var $a = $(this).find('a'); if ($a.length != 1) return;");
                    w.WriteLine(" var c = $a.attr('onclick'); $a.attr('onclick','return false;')");
                    w.WriteLine(" var h = $a.attr('href');");
                    w.WriteLine(" var o = $.proxy(new Function(c),$a[0]);");
                    w.WriteLine(" $(this).css('cursor','pointer').click(function(){");
                    w.WriteLine("  if (c && !o()) return; if (h) window.location=h;");
                    w.WriteLine(" });");
                    w.WriteLine("});");
                })
            );
        }
    }
}
