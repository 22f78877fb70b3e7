using System;
using System.IO;
using System.Web.UI;

namespace Privobex.BuildMaster.Web.Controls
{
    /// <summary>
    /// With ParseChildren(false), nested markup becomes child controls.
    /// </summary>
    [ParseChildren( false )]
    public class ScriptOnly : Control
    {
        public ScriptOnly()
        {
        }
        public ScriptOnly(params Control[] childControls)
        {
            foreach(Control control in childControls)
            {
                this.Controls.Add(control);
            }
        }

        /// <summary>
        /// Children are rendered to a buffer first, then emitted line by line as document.writeln
        /// calls. The markup is therefore produced by script where this control sits.
        /// </summary>
        protected override void Render(HtmlTextWriter writer)
        {
            // render the super control to the string writer
            var sw = new StringWriter();
            base.Render(new HtmlTextWriter(sw));

            // create the script wrapper
            writer.WriteLine("<script type=\"text/javascript\">");
            writer.Indent++;
            // read each line and wrap it as a single quoted document.write
            var sr = new StringReader(sw.ToString());
            while (sr.Peek() >= 0)
            {
                // prevent script problems by escaping each line for a JavaScript string
                writer.WriteLine("document.writeln('{0}');", CUtil.JavaScript.Escape(sr.ReadLine()).Trim());
            }
            writer.Indent--;
            writer.WriteLine("</script>");
        }
    }
}
