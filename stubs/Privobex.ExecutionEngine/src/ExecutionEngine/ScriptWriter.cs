// Replacement for the maker's Privobex.ExecutionEngine library: only the members this product calls.
using System;
using System.IO;
using System.Text;

namespace Privobex.ExecutionEngine
{
    /// <summary>Writes plan text, one line per call, indented by the depth of the block being written.</summary>
    public sealed class ScriptWriter
    {
        private const string IndentText = "    ";

        public ScriptWriter(TextWriter writer)
        {
            this.TextWriter = writer ?? throw new ArgumentNullException(nameof(writer));
        }

        public TextWriter TextWriter { get; }
        public int Indent { get; internal set; }

        /// <summary>Writes the text as a line at the current indentation.</summary>
        public void Write(string line)
        {
            for (int i = 0; i < this.Indent; i++)
                this.TextWriter.Write(IndentText);
            this.TextWriter.Write(line);
            this.TextWriter.Write('\n');
        }

        internal void WriteDescription(string description)
        {
            if (string.IsNullOrEmpty(description))
                return;
            foreach (var line in description.Replace("\r\n", "\n").Split('\n'))
                this.Write(line.Length > 0 ? "## " + line : "##");
        }

        internal void WriteBlock(ScopedStatementBlock block)
        {
            this.Write("{");
            this.Indent++;
            (block ?? new ScopedStatementBlock()).WriteContents(this);
            this.Indent--;
            this.Write("}");
        }

        /// <summary>
        /// A value as plan text: bare when it is a simple word, otherwise in double quotes, where a grave
        /// accent (`) keeps the next character (so `" is a quote inside the value).
        /// </summary>
        internal static string FormatValue(string value)
        {
            value = value ?? string.Empty;
            if (value.Length > 0 && IsSimple(value))
                return value;

            var text = new StringBuilder(value.Length + 2).Append('"');
            for (int i = 0; i < value.Length; i++)
            {
                char c = value[i];
                if (c == '`')
                {
                    text.Append('`');
                    if (i + 1 < value.Length)
                        text.Append(value[++i]);
                    else
                        text.Append('`');
                }
                else if (c == '"')
                {
                    text.Append("`\"");
                }
                else
                {
                    text.Append(c);
                }
            }
            return text.Append('"').ToString();
        }

        private static bool IsSimple(string value)
        {
            foreach (char c in value)
            {
                if (!char.IsLetterOrDigit(c) && "_.-\\/$@%~+*:".IndexOf(c) < 0)
                    return false;
            }
            return true;
        }
    }
}
