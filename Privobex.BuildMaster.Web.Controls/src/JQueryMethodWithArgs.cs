/*
 * Renders a script block that, once the document is ready, calls a named jQuery method on another
 * control's element, with optional arguments serialized as JSON. For example, a Target whose
 * ClientID is "x" and a JQueryMethod of "wijinputnumber" produce
 * $(function(){$('#x').wijinputnumber({...});});.
 */
using System;
using System.Web.UI;

namespace Privobex.BuildMaster.Web.Controls
{
    public sealed class JQueryMethodWithArgs : Control
    {
        public JQueryMethodWithArgs()
        {
        }

        public Control Target { get; set; }
        public String JQueryMethod { get; set; }
        public Object MethodArgs { get; set; }

        protected override void Render(HtmlTextWriter writer)
        {
            // Without a target or a method name, the control writes nothing to the page.
            if (this.Target == null || String.IsNullOrEmpty(this.JQueryMethod))
                return;

            writer.AddAttribute(HtmlTextWriterAttribute.Type, "text/javascript");
            writer.RenderBeginTag(HtmlTextWriterTag.Script);
            writer.Write("$(function(){$('#");
            writer.Write(this.Target.ClientID);
            writer.Write("').");
            writer.Write(this.JQueryMethod);
            writer.Write('(');
            // A null MethodArgs gives an empty argument list, as in .method().
            if (this.MethodArgs != null)
                Util.JavaScript.WriteJson(writer, this.MethodArgs);
            writer.WriteLine(");});");
            writer.RenderEndTag();
        }
    }
}
