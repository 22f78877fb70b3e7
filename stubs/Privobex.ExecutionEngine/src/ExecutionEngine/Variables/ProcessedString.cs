// Replacement for the maker's Privobex.ExecutionEngine library: only the members this product calls.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using System.Threading.Tasks;
using Privobex.ExecutionEngine.Executer;

namespace Privobex.ExecutionEngine.Variables
{
    /// <summary>
    /// Plan text with its expansions: $name, ${name}, @name, %name (variables), $Name(a, b) (functions;
    /// the prefix is the result's type), @(a, b) (vector) and %(k: v) (map). A grave accent (`) takes the
    /// next character as it is (`n, `t and `r give a new line, a tab and a carriage return).
    /// An @ or % that directly follows a letter or digit (as in "user@example.com" or "50%") is plain text.
    /// A text that is a single expansion evaluates to that value (which may be a vector or map);
    /// anything else evaluates to a scalar.
    /// </summary>
    public sealed class ProcessedString
    {
        public ProcessedString(TextValue value)
            : this(value == null ? Enumerable.Empty<TextValue>() : new[] { value })
        {
        }
        public ProcessedString(IEnumerable<TextValue> values)
        {
            this.Values = (values ?? Enumerable.Empty<TextValue>()).ToList().AsReadOnly();
        }

        public IReadOnlyList<TextValue> Values { get; }

        /// <summary>Throws <see cref="FormatException"/> for an unclosed expansion.</summary>
        public static ProcessedString Parse(string text)
        {
            var parser = new Parser(text ?? string.Empty);
            var result = parser.ParseSequence(null);
            if (parser.Position < parser.Text.Length)
                throw new FormatException($"Unexpected \"{parser.Text[parser.Position]}\" at position {parser.Position + 1} in \"{text}\".");
            return result;
        }

        /// <summary>The plan text that evaluates to the given value.</summary>
        public static ProcessedString FromRuntimeValue(RuntimeValue value)
        {
            switch (value.ValueType)
            {
                case RuntimeValueType.Vector:
                    return new ProcessedString(new ArrayTextValue(value.AsEnumerable().Select(FromRuntimeValue)));
                case RuntimeValueType.Map:
                    return new ProcessedString(new MapTextValue(value.AsDictionary().Select(p => new KeyValuePair<string, ProcessedString>(p.Key, FromRuntimeValue(p.Value)))));
                default:
                    var s = value.AsString();
                    return new ProcessedString(s.Length == 0 ? Enumerable.Empty<TextValue>() : new[] { new LiteralTextValue(s) });
            }
        }

        public RuntimeValue Evaluate(IVariableEvaluationContext context) => this.EvaluateValueAsync(context).AsTask().GetAwaiter().GetResult();

        public async ValueTask<RuntimeValue> EvaluateValueAsync(IVariableEvaluationContext context)
        {
            if (this.Values.Count == 0)
                return new RuntimeValue(string.Empty);
            if (this.Values.Count == 1)
                return await this.Values[0].EvaluateAsync(context).ConfigureAwait(false);

            var text = new StringBuilder();
            foreach (var part in this.Values)
            {
                var value = await part.EvaluateAsync(context).ConfigureAwait(false);
                if (value.ValueType != RuntimeValueType.Scalar)
                    throw new ExecutionFailureException($"The {value.ValueType.ToString().ToLowerInvariant()} value of {part} cannot be used inside a string.");
                text.Append(value.AsString());
            }
            return new RuntimeValue(text.ToString());
        }

        public void Write(TextWriter writer) => writer.Write(this.ToString());

        public override string ToString()
        {
            var text = new StringBuilder();
            this.WriteTo(text, false);
            return text.ToString();
        }

        internal void WriteTo(StringBuilder text, bool inCollection)
        {
            for (int i = 0; i < this.Values.Count; i++)
            {
                if (this.Values[i] is VariableTextValue variable)
                {
                    // Braces keep the name apart from text that would otherwise continue it.
                    var next = i + 1 < this.Values.Count ? this.Values[i + 1] as LiteralTextValue : null;
                    bool braces = next != null && next.Text.Length > 0 && (RuntimeVariableName.IsNameChar(next.Text[0]) || next.Text[0] == '(');
                    variable.WriteName(text, braces);
                }
                else
                {
                    this.Values[i].WriteTo(text, inCollection);
                }
            }
        }

        private sealed class Parser
        {
            public Parser(string text) => this.Text = text;

            public string Text { get; }
            public int Position { get; private set; }

            private char Current => this.Text[this.Position];
            private bool AtEnd => this.Position >= this.Text.Length;

            /// <summary>Reads parts up to the end or, at parenthesis depth 0, one of the stop characters.</summary>
            public ProcessedString ParseSequence(string stopChars)
            {
                var parts = new List<TextValue>();
                var literal = new StringBuilder();
                int depth = 0;

                void flush()
                {
                    if (literal.Length > 0)
                    {
                        parts.Add(new LiteralTextValue(literal.ToString()));
                        literal.Clear();
                    }
                }

                while (!this.AtEnd)
                {
                    char c = this.Current;
                    if (stopChars != null && depth == 0 && stopChars.IndexOf(c) >= 0)
                        break;

                    if (c == '`')
                    {
                        this.Position++;
                        if (this.AtEnd)
                        {
                            literal.Append('`');
                            break;
                        }
                        char e = this.Current;
                        literal.Append(e == 'n' ? '\n' : e == 't' ? '\t' : e == 'r' ? '\r' : e);
                        this.Position++;
                        continue;
                    }

                    if (c == '$' || c == '@' || c == '%')
                    {
                        var previous = this.Position > 0 ? this.Text[this.Position - 1] : ' ';
                        bool glued = c != '$' && RuntimeVariableName.IsNameChar(previous) && literal.Length > 0;
                        if (!glued)
                        {
                            var reference = this.TryParseReference();
                            if (reference != null)
                            {
                                flush();
                                parts.Add(reference);
                                continue;
                            }
                        }
                    }

                    if (stopChars != null)
                    {
                        if (c == '(')
                            depth++;
                        else if (c == ')')
                            depth--;
                    }

                    literal.Append(c);
                    this.Position++;
                }

                flush();
                return new ProcessedString(parts);
            }

            private TextValue TryParseReference()
            {
                int start = this.Position;
                char prefix = this.Current;
                var type = RuntimeVariableName.TypeFromPrefix(prefix).Value;
                this.Position++;

                if (!this.AtEnd && this.Current == '(' && prefix != '$')
                {
                    this.Position++;
                    return prefix == '@' ? new ArrayTextValue(this.ParseItems(start)) : this.ParseMap(start);
                }

                if (!this.AtEnd && this.Current == '{')
                {
                    int close = this.Text.IndexOf('}', this.Position);
                    if (close < 0)
                        throw new FormatException($"Unclosed \"{prefix}{{\" at position {start + 1} in \"{this.Text}\".");
                    var braced = this.Text.Substring(this.Position + 1, close - this.Position - 1);
                    if (!RuntimeVariableName.IsLegalVariableName(braced))
                        throw new FormatException($"Invalid variable name \"{braced}\" at position {start + 1} in \"{this.Text}\".");
                    this.Position = close + 1;
                    return new VariableTextValue(new RuntimeVariableName(braced, type));
                }

                int nameStart = this.Position;
                while (!this.AtEnd && RuntimeVariableName.IsNameChar(this.Current))
                    this.Position++;
                if (this.Position == nameStart)
                {
                    this.Position = start;
                    return null;
                }

                var name = new RuntimeVariableName(this.Text.Substring(nameStart, this.Position - nameStart), type);
                if (!this.AtEnd && this.Current == '(')
                {
                    this.Position++;
                    return new FunctionTextValue(name, this.ParseItems(start));
                }
                return new VariableTextValue(name);
            }

            /// <summary>Reads "a, b, c)" after an opening parenthesis.</summary>
            private List<ProcessedString> ParseItems(int start)
            {
                var items = new List<ProcessedString>();
                this.SkipWhiteSpace();
                if (!this.AtEnd && this.Current == ')')
                {
                    this.Position++;
                    return items;
                }

                while (true)
                {
                    this.SkipWhiteSpace();
                    items.Add(Trim(this.ParseSequence(",)")));
                    if (this.AtEnd)
                        throw new FormatException($"Unclosed \"(\" at position {start + 1} in \"{this.Text}\".");
                    char c = this.Current;
                    this.Position++;
                    if (c == ')')
                        return items;
                }
            }

            /// <summary>Reads "key: value, key: value)" after "%(".</summary>
            private MapTextValue ParseMap(int start)
            {
                var entries = new List<KeyValuePair<string, ProcessedString>>();
                this.SkipWhiteSpace();
                if (!this.AtEnd && this.Current == ')')
                {
                    this.Position++;
                    return new MapTextValue(entries);
                }

                while (true)
                {
                    this.SkipWhiteSpace();
                    var key = Trim(this.ParseSequence(":,)"));
                    if (this.AtEnd || this.Current != ':')
                        throw new FormatException($"Expected \"key: value\" in the map at position {start + 1} in \"{this.Text}\".");
                    if (key.Values.Any(v => !(v is LiteralTextValue)))
                        throw new FormatException($"A map key must be plain text, at position {start + 1} in \"{this.Text}\".");
                    this.Position++;
                    this.SkipWhiteSpace();
                    var value = Trim(this.ParseSequence(",)"));
                    entries.Add(new KeyValuePair<string, ProcessedString>(string.Concat(key.Values.Cast<LiteralTextValue>().Select(v => v.Text)), value));
                    if (this.AtEnd)
                        throw new FormatException($"Unclosed \"%(\" at position {start + 1} in \"{this.Text}\".");
                    char c = this.Current;
                    this.Position++;
                    if (c == ')')
                        return new MapTextValue(entries);
                }
            }

            private void SkipWhiteSpace()
            {
                while (!this.AtEnd && char.IsWhiteSpace(this.Current))
                    this.Position++;
            }

            private static ProcessedString Trim(ProcessedString value)
            {
                if (value.Values.Count > 0 && value.Values[value.Values.Count - 1] is LiteralTextValue last)
                {
                    var trimmed = last.Text.TrimEnd();
                    var parts = value.Values.Take(value.Values.Count - 1).ToList();
                    if (trimmed.Length > 0)
                        parts.Add(new LiteralTextValue(trimmed));
                    return new ProcessedString(parts);
                }
                return value;
            }
        }
    }
}
