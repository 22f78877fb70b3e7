/*
 * Controls whose output comes from a delegate supplied by the caller, in three wrappers: raw
 * output, output inside a script element, and output inside a script element and a jQuery
 * document-ready function. Each Render override checks Visible itself and then calls the stored
 * delegate once.
 */
using System;
using System.Web.UI;
using Privobex.BuildMaster.Web.Controls.ClientScripting;

namespace Privobex.BuildMaster.Web.Controls
{
    /// <summary>
    /// A <see cref="Control">Control</see> that will call a given delegate when rendering itself.
    /// </summary>
    public class RenderDelegator : Control
    {
        public delegate void RenderHandler(HtmlTextWriter writer);
        /// <summary>
        /// The field is protected so subclasses can call the delegate inside their own wrappers.
        /// </summary>
        protected RenderHandler renderDelegate;
        public RenderDelegator(RenderHandler del)
        {
            // A null delegate is rejected here, so Render can call it without a check.
            if (del == null)
                throw new ArgumentNullException("del");
            this.renderDelegate = del;
        }
        protected override void Render(HtmlTextWriter writer)
        {
            if (!this.Visible)
                return;
            renderDelegate.Invoke(writer);
        }
    }
    public class RenderClientScriptDelegator : RenderDelegator
    {
        public RenderClientScriptDelegator(RenderHandler del)  : base(del)
        {
        }

        protected override void Render(HtmlTextWriter writer)
        {
            if (!this.Visible)
                return;
            writer.Write("<script type='text/javascript'>");
            renderDelegate.Invoke(writer);
            writer.Write("</script>");
        }
    }
    public class RenderJQueryDocReadyDelegator : RenderClientScriptDelegator
    {
        public RenderJQueryDocReadyDelegator(RenderHandler del)
          : base(del)
        {
        }

        protected override void Render(HtmlTextWriter writer)
        {
            // This override writes the script tags itself instead of calling the base Render, so
            // the ready function is placed inside them.
            if (!this.Visible)
                return;
            writer.Write("<script type='text/javascript'>");
            writer.Write("$(function(){");
            renderDelegate.Invoke(writer);
            writer.Write("});");
            writer.Write("</script>");
        }
    }
}
