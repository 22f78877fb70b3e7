/*
 * Pairs a control to render again with a data string, and turns the control into a jQuery id
 * selector for client script. The implicit conversion lets a bare Control be assigned where a
 * directive is expected; its Data stays null.
 */
using System;
using System.Web;
using System.Web.UI;

namespace Privobex.BuildMaster.Web.Controls
{
    public sealed class PartialRenderDirective
    {
        public PartialRenderDirective()
        {
        }

        /// <summary>The target to render again, and the data the page's partial render is asked with.</summary>
        public PartialRenderDirective(Control target, string data)
        {
            this.Target = target;
            this.Data = data;
        }

        public Control Target { get; set; }
        public String Data { get; set; }

        public String GetSelector()
        {
            // Without a target there is no selector, so null is returned instead of a lone '#'.
            if (this.Target == null)
                return null;

            return "#" + this.Target.ClientID;
        }

        public static implicit operator PartialRenderDirective(Control target)
        {
            return new PartialRenderDirective { Target = target };
        }
    }
}
