// Replacement for the maker's Privobex.Web library: only the members this product calls.
using System.IO;
using System.Text;
using System.Web;
using System.Web.UI;

namespace Privobex.Web
{
    /// <summary>
    /// A light HTML writer over a <see cref="TextWriter"/>: start tags stay open for attributes until content or
    /// the end tag follows; void elements with no content close as "/>".
    /// </summary>
    public sealed class SlimHtmlTextWriter : TextWriter
    {
        private static readonly HashSet<string> VoidTags = new HashSet<string>(StringComparer.OrdinalIgnoreCase)
        {
            "area", "base", "br", "col", "embed", "hr", "img", "input", "link", "meta", "param", "source", "track", "wbr"
        };

        private readonly TextWriter inner;
        private readonly Stack<string> tags = new Stack<string>();
        private bool startTagOpen;

        public SlimHtmlTextWriter(TextWriter writer) : this(writer, 0, false) { }
        public SlimHtmlTextWriter(TextWriter writer, int indent) : this(writer, indent, false) { }
        /// <param name="disableFormatting">true to write no line breaks of formatting.</param>
        public SlimHtmlTextWriter(TextWriter writer, int indent, bool disableFormatting)
        {
            this.inner = writer ?? throw new ArgumentNullException(nameof(writer));
            this.Indent = indent;
            this.DisableFormatting = disableFormatting;
            this.HtmlWriter = writer as HtmlTextWriter;
        }

        public override Encoding Encoding => this.inner.Encoding;
        public int Indent { get; }
        public bool DisableFormatting { get; set; }
        /// <summary>The page's writer when this one wraps it (controls of the page are rendered into it).</summary>
        public HtmlTextWriter HtmlWriter { get; }

        /// <summary>Writes through an ASP.NET writer: what is written goes straight to it, nothing is held back.</summary>
        public static implicit operator SlimHtmlTextWriter(HtmlTextWriter writer) => writer == null ? null : new SlimHtmlTextWriter(writer, writer.Indent);

        public void WriteStartTag(string tagName)
        {
            if (string.IsNullOrEmpty(tagName))
                throw new ArgumentNullException(nameof(tagName));
            this.CloseStartTag();
            this.inner.Write('<');
            this.inner.Write(tagName);
            this.tags.Push(tagName);
            this.startTagOpen = true;
        }

        public void WriteAttribute(string name, string value)
        {
            if (!this.startTagOpen)
                throw new InvalidOperationException("Attributes can only be written right after a start tag.");
            if (value == null)
                return;
            this.inner.Write(' ');
            this.inner.Write(name);
            this.inner.Write("=\"");
            this.inner.Write(HttpUtility.HtmlAttributeEncode(value));
            this.inner.Write('"');
        }

        public void WriteEndTag()
        {
            if (this.tags.Count == 0)
                throw new InvalidOperationException("There is no open tag to end.");
            var tag = this.tags.Pop();
            if (this.startTagOpen && VoidTags.Contains(tag))
            {
                this.inner.Write(" />");
                this.startTagOpen = false;
                return;
            }
            this.CloseStartTag();
            if (!VoidTags.Contains(tag))
            {
                this.inner.Write("</");
                this.inner.Write(tag);
                this.inner.Write('>');
            }
        }

        public void WriteEndTag(string tagName)
        {
            if (this.tags.Count > 0 && string.Equals(this.tags.Peek(), tagName, StringComparison.OrdinalIgnoreCase))
            {
                this.WriteEndTag();
                return;
            }
            this.CloseStartTag();
            this.inner.Write("</" + tagName + ">");
        }

        public void WriteEncodedText(string text)
        {
            this.CloseStartTag();
            if (!string.IsNullOrEmpty(text))
                this.inner.Write(HttpUtility.HtmlEncode(text));
        }

        /// <summary>Finishes a pending start tag ("&gt;") so content can follow.</summary>
        public void CloseStartTag()
        {
            if (this.startTagOpen)
            {
                this.inner.Write('>');
                this.startTagOpen = false;
            }
        }

        public override void Write(char value)
        {
            this.CloseStartTag();
            this.inner.Write(value);
        }

        public override void Write(string value)
        {
            this.CloseStartTag();
            this.inner.Write(value);
        }

        public override void Write(char[] buffer, int index, int count)
        {
            this.CloseStartTag();
            this.inner.Write(buffer, index, count);
        }

        public override void WriteLine()
        {
            this.CloseStartTag();
            if (!this.DisableFormatting)
                this.inner.WriteLine();
        }

        public override void WriteLine(string value)
        {
            this.Write(value);
            this.WriteLine();
        }

        public override void Flush()
        {
            this.CloseStartTag();
            this.inner.Flush();
        }

        public override string ToString() => this.inner.ToString();

        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                this.CloseStartTag();
                this.inner.Flush();
            }
            base.Dispose(disposing);
        }
    }
}
