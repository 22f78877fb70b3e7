/*
 * Wraps a control together with a list of hyperlinks that appears as a hover menu.
 * CreateChildControls adds the wrapped control, then, when there are links, a ul of li items plus
 * a jQuery document-ready script that shows the list after the pointer rests on the control and
 * hides it on mouseout or click. Render uses MenuVisible to drop the menu and output only the
 * wrapped control.
 */
using Privobex.BuildMaster.Web.Controls;
using Privobex.Web.Controls;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Web.UI;
using System.Web.UI.WebControls;
using Privobex.Web.Controls.SimpleHtml;

namespace Privobex.BuildMaster.Web.WebApplication.Controls
{
    public sealed class DelayedHoverMenu : CompositeControl
    {
        private Control attachedToControl;
        private IEnumerable<HyperLink> menuItems;

        public bool MenuVisible { get; set; }
        public int Delay { get; set; }

        /// <summary>
        /// Delay is passed to jQuery show() in the script, so it sets the length of the reveal
        /// animation in milliseconds, not the wait before the menu appears.
        /// </summary>
        public DelayedHoverMenu(Control attachedToControl, IEnumerable<HyperLink> menuLinks)
        {
            if (attachedToControl == null) throw new ArgumentNullException("attachedToControl");
            if (menuLinks == null) throw new ArgumentNullException("menuItems");

            this.attachedToControl = attachedToControl;
            this.menuItems = menuLinks;
            this.MenuVisible = true;
            this.Delay = 150;
        }
        protected override void CreateChildControls()
        {
            base.CreateChildControls();

            this.Controls.Add(this.attachedToControl);

            // With no links, no list or script is emitted and the wrapped control renders alone.
            if (!this.menuItems.Any()) return;

            var ctlDelayedHoverMenu = new Ul(this.menuItems.Select(item => new Li(item))) 
            {
                ID = "ctlDelayedHoverMenu",
                Class = "delayed-hover-menu"
            };
            this.Controls.Add(
                ctlDelayedHoverMenu,
                new RenderJQueryDocReadyDelegator(
                    delegate(TextWriter w)
                    {
                        // The hover wait is fixed at 200 ms, and lastTimeout lets mouseout cancel
                        // a reveal that is still pending. Mouseover on the list shows it again
                        // after the wrapped control's mouseout has hidden it, so the menu stays
                        // open while the pointer moves onto it.
                        w.Write(@"
var lastTimeout = null;
$('#" + this.attachedToControl.ClientID + @"').mouseover(
    function(){
        lastTimeout = setTimeout(
            function() { $('#" + ctlDelayedHoverMenu.ClientID + @"').show(" + this.Delay + @"); },
            200
        );
    }
);
$('#" + ctlDelayedHoverMenu.ClientID + @"').mouseover(
    function(){
        $('#" + ctlDelayedHoverMenu.ClientID + @"').show();
    }
);
$('#" + this.attachedToControl.ClientID + ",#" + ctlDelayedHoverMenu.ClientID + @"').mouseout(
    function(){
        clearTimeout(lastTimeout);
        $('#" + ctlDelayedHoverMenu.ClientID + @"').hide();
    }
);
$('#" + this.attachedToControl.ClientID + ",#" + ctlDelayedHoverMenu.ClientID + @"').click(
    function(){
        $('#" + ctlDelayedHoverMenu.ClientID + @"').hide();
    }
);
");
                    }
                )
            );
        }
        protected override void Render(HtmlTextWriter writer)
        {
            if (!this.Visible) return;
            if (!this.MenuVisible)
            {
                this.attachedToControl.RenderControl(writer);
                return;
            }
            
            base.Render(writer);
        }
    }
}
