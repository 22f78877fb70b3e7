// Replacement for the maker's Privobex.ExecutionEngine library: only the members this product calls.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using Privobex.ExecutionEngine.Parser.Processor;

namespace Privobex.ExecutionEngine.Parser
{
    /// <summary>The plan language's recursive-descent parser (the grammar is described on <see cref="Compiler"/>).</summary>
    internal sealed class ScriptParser
    {
        private readonly string text;
        private int position;

        public ScriptParser(string text)
        {
            this.text = text.Replace("\r\n", "\n").Replace('\r', '\n');
        }

        public List<string> Headers { get; } = new List<string>();

        private bool AtEnd => this.position >= this.text.Length;
        private char Current => this.text[this.position];
        private char Peek(int offset = 1) => this.position + offset < this.text.Length ? this.text[this.position + offset] : '\0';

        public ScopedStatementBlock ParsePlan()
        {
            var templates = new List<NamedTemplate>();
            var statements = this.ParseStatements(templates);
            if (!this.AtEnd)
                throw this.Error("Unexpected \"}\".");
            try
            {
                return new ScopedStatementBlock(statements, templates);
            }
            catch (ArgumentException ex)
            {
                throw this.Error(ex.Message.Split('\n')[0].Replace(" (Parameter 'templates')", string.Empty).Replace("\r", string.Empty));
            }
        }

        /// <summary>Reads statements up to the end or a closing brace; modules are allowed only when <paramref name="templates"/> is given.</summary>
        private List<Statement> ParseStatements(List<NamedTemplate> templates)
        {
            var statements = new List<Statement>();
            while (true)
            {
                var description = this.SkipTrivia(templates != null);
                if (this.AtEnd || this.Current == '}')
                    return statements;

                int line = this.LineNumber;
                if (this.IsKeyword("module") || this.IsKeyword("template"))
                {
                    if (templates == null)
                        throw this.Error("A module can only be defined at the top level of a plan.");
                    templates.Add(this.ParseTemplate());
                    continue;
                }

                var statement = this.ParseStatement();
                statement.Description = description;
                statement.LineNumber = line;
                statements.Add(statement);
            }
        }

        private Statement ParseStatement()
        {
            if (this.Current == '{')
                return new AnonymousBlockStatement(this.ParseBlock());

            int start = this.position;
            var word = this.ReadWord();
            if (word.Length == 0)
                throw this.Error($"Unexpected \"{this.Current}\".");

            switch (word)
            {
                case "set":
                    return this.ParseSet();
                case "if":
                    return this.ParseIf();
                case "for":
                    {
                        var contextType = this.ReadRequiredWord("a block property such as server or directory");
                        var value = this.ReadValue(ValueKind.Word);
                        return new SetContextStatement(contextType, value, this.ParseBlock());
                    }
                case "foreach":
                    {
                        this.SkipSpace();
                        var target = this.ReadBare(ValueKind.Word);
                        this.ExpectKeyword("in");
                        var source = this.ReadValue(ValueKind.Word);
                        if (target.Length > 0 && "$@%".IndexOf(target[0]) >= 0)
                        {
                            var variable = RuntimeVariableName.TryParse(target) ?? throw this.Error($"Invalid variable name \"{target}\".");
                            return new IterationBlockStatement(variable, source, this.ParseBlock());
                        }
                        if (!QualifiedName.IsLegalName(target))
                            throw this.Error($"Expected a variable or a block property after \"foreach\", not \"{target}\".");
                        return new ContextIterationStatement(target, source, this.ParseBlock());
                    }
                case "with":
                    {
                        var flags = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
                        do
                        {
                            var name = this.ReadRequiredWord("a flag name");
                            this.SkipSpace();
                            this.Expect('=');
                            flags[name] = this.ReadValue(ValueKind.Flag);
                            this.SkipSpace();
                        }
                        while (this.TryRead(','));
                        return new ExecutionDirectiveStatement(flags, this.ParseBlock());
                    }
                case "try":
                    {
                        var tryBlock = this.ParseBlock();
                        this.SkipTrivia(false);
                        this.ExpectKeyword("catch");
                        return new TryStatement(tryBlock, this.ParseBlock());
                    }
                case "call":
                    {
                        var name = this.ReadQualifiedName();
                        var arguments = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
                        var outArguments = new Dictionary<string, RuntimeVariableName>(StringComparer.OrdinalIgnoreCase);
                        this.SkipSpace();
                        if (this.TryRead('('))
                            this.ParseNamedArguments(arguments, outArguments);
                        this.ExpectEnd();
                        return new CallTemplateStatement(name, arguments, outArguments);
                    }
                case "await":
                    {
                        this.SkipSpace();
                        string token = null;
                        if (!this.AtEnd && this.Current != ';')
                            token = this.ReadValue(ValueKind.Word);
                        this.ExpectEnd();
                        return new AwaitStatement(token);
                    }
                case "warn":
                    this.ExpectEnd();
                    return new WarnStatement();
                case "error":
                    this.ExpectEnd();
                    return new ErrorStatement();
                case "fail":
                    this.ExpectEnd();
                    return new FailStatement();
                case "throw":
                    this.ExpectEnd();
                    return new ThrowStatement();
                case "else":
                    throw this.Error("\"else\" without \"if\".");
                case "catch":
                    throw this.Error("\"catch\" without \"try\".");
            }

            var actionName = QualifiedName.TryParse(word) ?? throw this.Error($"\"{word}\" is not a statement or an operation name.");
            return this.ParseAction(actionName);
        }

        private Statement ParseAction(QualifiedName actionName)
        {
            var positional = new List<string>();
            var arguments = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
            var outArguments = new Dictionary<string, RuntimeVariableName>(StringComparer.OrdinalIgnoreCase);
            int start = -1, end = -1;
            while (true)
            {
                this.SkipSpace();
                end = this.position;
                if (this.AtEnd)
                    throw this.Error($"Expected \";\" after \"{actionName}\".");
                if (this.Current == ';')
                {
                    this.position++;
                    break;
                }
                if (this.Current == '(')
                {
                    this.position++;
                    this.ParseNamedArguments(arguments, outArguments);
                    this.ExpectEnd();
                    break;
                }
                if (this.Current == '{' || this.Current == '}')
                    throw this.Error($"Expected \";\" after \"{actionName}\".");
                if (start < 0)
                    start = this.position;
                positional.Add(this.ReadValue(ValueKind.Word));
            }

            // A log statement's message is the whole rest of the statement (one value, or several words as written).
            if (actionName.Namespace == null && positional.Count > 0 && arguments.Count == 0 && outArguments.Count == 0)
            {
                foreach (LogLevel level in Enum.GetValues(typeof(LogLevel)))
                {
                    if (string.Equals(actionName.Name, LogStatement.GetOperationName(level), StringComparison.OrdinalIgnoreCase))
                        return new LogStatement(level, positional.Count == 1 ? positional[0] : this.text.Substring(start, end - start).Trim());
                }
            }
            // So is any other operation's default argument (several words as written, up to its "(" or ";").
            if (positional.Count > 1)
                positional = new List<string> { this.text.Substring(start, end - start).Trim() };
            return new ActionStatement(actionName, arguments, positional, outArguments);
        }

        /// <summary>Reads "Name: value, Output => $var)" after the opening parenthesis.</summary>
        private void ParseNamedArguments(Dictionary<string, string> arguments, Dictionary<string, RuntimeVariableName> outArguments)
        {
            this.SkipSpace();
            if (this.TryRead(')'))
                return;
            while (true)
            {
                var name = this.ReadRequiredWord("an argument name");
                if (arguments.ContainsKey(name) || outArguments.ContainsKey(name))
                    throw this.Error($"Argument \"{name}\" is given more than once.");
                this.SkipSpace();
                if (this.Current == '=' && this.Peek() == '>')
                {
                    this.position += 2;
                    this.SkipSpace();
                    var variable = this.ReadBare(ValueKind.Argument);
                    outArguments[name] = RuntimeVariableName.TryParse(variable) ?? throw this.Error($"Expected a variable after \"{name} =>\", not \"{variable}\".");
                }
                else
                {
                    this.Expect(':');
                    arguments[name] = this.ReadValue(ValueKind.Argument);
                }
                this.SkipSpace();
                if (this.TryRead(')'))
                    return;
                this.Expect(',');
            }
        }

        private Statement ParseSet()
        {
            this.SkipSpace();
            var mode = VariableAssignmentMode.Assert;
            bool global = false;
            if (this.IsKeyword("local"))
            {
                this.ReadWord();
                mode = VariableAssignmentMode.Override;
            }
            else if (this.IsKeyword("global"))
            {
                this.ReadWord();
                global = true;
            }

            this.SkipSpace();
            var nameText = this.ReadBare(ValueKind.Flag);
            var name = RuntimeVariableName.TryParse(nameText) ?? throw this.Error($"Expected a variable name after \"set\", not \"{nameText}\".");
            this.SkipSpace();
            this.Expect('=');
            var value = this.ReadValue(ValueKind.Assignment);
            this.ExpectEnd();
            return global ? new DeclareGlobalStatement(name, value) : (Statement)new AssignVariableStatement(name, value, mode);
        }

        private Statement ParseIf()
        {
            var predicate = this.ParseOr();
            var trueBlock = this.ParseBlock();
            int save = this.position;
            this.SkipTrivia(false);
            if (this.IsKeyword("else"))
            {
                this.ReadWord();
                this.SkipTrivia(false);
                if (this.IsKeyword("if"))
                {
                    int line = this.LineNumber;
                    this.ReadWord();
                    var nested = this.ParseIf();
                    nested.LineNumber = line;
                    return new PredicateStatement(predicate, trueBlock, new ScopedStatementBlock(nested));
                }
                return new PredicateStatement(predicate, trueBlock, this.ParseBlock());
            }
            this.position = save;
            return new PredicateStatement(predicate, trueBlock);
        }

        private Predicate ParseOr()
        {
            var items = new List<Predicate> { this.ParseAnd() };
            while (this.TryReadOperator("||"))
                items.Add(this.ParseAnd());
            return items.Count == 1 ? items[0] : new OrPredicate(items);
        }
        private Predicate ParseAnd()
        {
            var items = new List<Predicate> { this.ParseUnary() };
            while (this.TryReadOperator("&&"))
                items.Add(this.ParseUnary());
            return items.Count == 1 ? items[0] : new AndPredicate(items);
        }
        private Predicate ParseUnary()
        {
            this.SkipSpace();
            if (this.AtEnd)
                throw this.Error("Expected a condition.");
            if (this.Current == '!' && this.Peek() != '=')
            {
                this.position++;
                return new NotPredicate(this.ParseUnary());
            }
            if (this.Current == '(')
            {
                this.position++;
                var inner = this.ParseOr();
                this.SkipSpace();
                this.Expect(')');
                return inner;
            }
            if (this.Current == '{')
                throw this.Error("Expected a condition.");

            var value1 = this.ReadValue(ValueKind.Condition);
            if (this.TryReadOperator("=="))
                return new EqualityPredicate(value1, this.ReadValue(ValueKind.Condition));
            if (this.TryReadOperator("!="))
                return new InequalityPredicate(value1, this.ReadValue(ValueKind.Condition));
            return new TruePredicate(value1);
        }

        private NamedTemplate ParseTemplate()
        {
            this.ReadWord();
            var name = this.ReadRequiredWord("a module name");
            var parameters = new List<TemplateArgumentInfo>();
            this.SkipSpace();
            if (this.TryRead('<'))
            {
                this.SkipSpace();
                if (!this.TryRead('>'))
                {
                    while (true)
                    {
                        this.SkipSpace();
                        bool isOut = false;
                        if (this.IsKeyword("out"))
                        {
                            this.ReadWord();
                            isOut = true;
                            this.SkipSpace();
                        }
                        var nameText = this.ReadBare(ValueKind.Parameter);
                        var variable = RuntimeVariableName.TryParse(nameText) ?? throw this.Error($"Expected a parameter variable, not \"{nameText}\".");
                        this.SkipSpace();
                        string defaultValue = null;
                        if (!isOut && this.TryRead('='))
                            defaultValue = this.ReadValue(ValueKind.Parameter);
                        parameters.Add(new TemplateArgumentInfo(variable, defaultValue, isOut));
                        this.SkipSpace();
                        if (this.TryRead('>'))
                            break;
                        this.Expect(',');
                    }
                }
            }
            try
            {
                return new NamedTemplate(name, parameters, this.ParseBlock());
            }
            catch (ArgumentException ex)
            {
                throw this.Error(ex.Message);
            }
        }

        private ScopedStatementBlock ParseBlock()
        {
            this.SkipTrivia(false);
            this.Expect('{');
            var statements = this.ParseStatements(null);
            if (this.AtEnd)
                throw this.Error("Expected \"}\".");
            this.position++;
            return new ScopedStatementBlock(statements);
        }

        private enum ValueKind
        {
            /// <summary>Ends at white space, ";", "{" or an unmatched ")".</summary>
            Word,
            /// <summary>Ends at "," or ")"; may hold spaces.</summary>
            Argument,
            /// <summary>Ends at white space, "," or "{".</summary>
            Flag,
            /// <summary>Ends at ";"; may hold spaces.</summary>
            Assignment,
            /// <summary>Ends at "," or "&gt;"; may hold spaces.</summary>
            Parameter,
            /// <summary>Ends at white space, "{", an unmatched ")", "==", "!=", "&amp;&amp;" or "||".</summary>
            Condition
        }

        private string ReadValue(ValueKind kind)
        {
            this.SkipSpace();
            if (this.AtEnd)
                throw this.Error("Expected a value.");
            if (this.Current == '"')
                return this.ReadQuoted();
            if (this.Current == '>' && this.Peek() == '>')
                return this.ReadSwim();
            var value = this.ReadBare(kind);
            if (value.Length == 0)
                throw this.Error(this.Current == ';' || this.Current == ',' || this.Current == ')' || this.Current == '{' ? "Expected a value." : $"Unexpected \"{this.Current}\".");
            return value;
        }

        private string ReadQuoted()
        {
            int line = this.LineNumber;
            this.position++;
            var value = new StringBuilder();
            while (true)
            {
                if (this.AtEnd)
                    throw new SyntaxException(line, "Unclosed quoted text.");
                char c = this.Current;
                if (c == '`' && this.position + 1 < this.text.Length)
                {
                    value.Append(c).Append(this.text[this.position + 1]);
                    this.position += 2;
                    continue;
                }
                this.position++;
                if (c == '"')
                    return value.ToString();
                value.Append(c);
            }
        }

        /// <summary>
        /// Reads a swim string, "&gt;&gt; text &gt;&gt;": the text between the markers, as a quoted value's, but for the line
        /// break (and white space) that follows the opening marker and the one that precedes the closing marker.
        /// </summary>
        private string ReadSwim()
        {
            int line = this.LineNumber;
            this.position += 2;
            int start = this.position;
            while (!this.AtEnd && !(this.Current == '>' && this.Peek() == '>'))
                this.position += this.Current == '`' ? 2 : 1;
            if (this.AtEnd)
                throw new SyntaxException(line, "Unclosed swim string.");
            var value = this.text.Substring(start, this.position - start);
            this.position += 2;
            int first = value.IndexOf('\n');
            if (first >= 0 && value.Substring(0, first).Trim().Length == 0)
                value = value.Substring(first + 1);
            int last = value.LastIndexOf('\n');
            return last >= 0 && value.Substring(last).Trim().Length == 0 ? value.Substring(0, last) : value;
        }

        private string ReadBare(ValueKind kind)
        {
            var value = new StringBuilder();
            int depth = 0;
            while (!this.AtEnd)
            {
                char c = this.Current;
                if (c == '`' && this.position + 1 < this.text.Length)
                {
                    value.Append(c).Append(this.text[this.position + 1]);
                    this.position += 2;
                    continue;
                }
                if (depth == 0)
                {
                    bool spaces = kind == ValueKind.Argument || kind == ValueKind.Assignment || kind == ValueKind.Parameter;
                    if (char.IsWhiteSpace(c) && !spaces)
                        break;
                    if (c == ';' && kind != ValueKind.Argument && kind != ValueKind.Parameter)
                        break;
                    if (c == ')' && kind != ValueKind.Assignment)
                        break;
                    if (c == '{' && (kind == ValueKind.Word || kind == ValueKind.Flag || kind == ValueKind.Condition))
                        break;
                    if (c == ',' && (kind == ValueKind.Argument || kind == ValueKind.Flag || kind == ValueKind.Parameter))
                        break;
                    if (c == '>' && kind == ValueKind.Parameter)
                        break;
                    if (c == '=' && (kind == ValueKind.Flag || (kind == ValueKind.Parameter && value.Length > 0 && "$@%".IndexOf(value[0]) >= 0 && RuntimeVariableName.TryParse(value.ToString().Trim()) != null)))
                        break;
                    if (kind == ValueKind.Condition && ((c == '=' || c == '!') && this.Peek() == '=' || c == '&' && this.Peek() == '&' || c == '|' && this.Peek() == '|'))
                        break;
                    if (kind == ValueKind.Argument && c == '=' && this.Peek() == '>' && value.ToString().Trim().Length == 0)
                        break;
                }
                if (c == '(')
                    depth++;
                else if (c == ')')
                    depth--;
                value.Append(c);
                this.position++;
            }
            return value.ToString().Trim();
        }

        /// <summary>Reads a name made of letters, digits, "_", "-", "." and "::".</summary>
        private string ReadWord()
        {
            this.SkipSpace();
            int start = this.position;
            while (!this.AtEnd && (char.IsLetterOrDigit(this.Current) || this.Current == '_' || this.Current == '-' || this.Current == '.' || (this.Current == ':' && this.Peek() == ':') || (this.Current == ':' && this.position > start && this.text[this.position - 1] == ':')))
                this.position++;
            return this.text.Substring(start, this.position - start);
        }
        private string ReadRequiredWord(string what)
        {
            var word = this.ReadWord();
            if (word.Length == 0)
                throw this.Error($"Expected {what}.");
            return word;
        }
        private QualifiedName ReadQualifiedName()
        {
            var word = this.ReadRequiredWord("a name");
            return QualifiedName.TryParse(word) ?? throw this.Error($"Invalid name \"{word}\".");
        }

        private bool IsKeyword(string keyword)
        {
            if (string.CompareOrdinal(this.text, this.position, keyword, 0, keyword.Length) != 0)
                return false;
            char next = this.Peek(keyword.Length);
            return !(char.IsLetterOrDigit(next) || next == '_' || next == '-' || next == ':' || next == '.');
        }
        private void ExpectKeyword(string keyword)
        {
            this.SkipSpace();
            if (!this.IsKeyword(keyword))
                throw this.Error($"Expected \"{keyword}\".");
            this.position += keyword.Length;
        }

        private bool TryReadOperator(string op)
        {
            this.SkipSpace();
            if (string.CompareOrdinal(this.text, this.position, op, 0, op.Length) != 0)
                return false;
            this.position += op.Length;
            return true;
        }
        private bool TryRead(char c)
        {
            if (this.AtEnd || this.Current != c)
                return false;
            this.position++;
            return true;
        }
        private void Expect(char c)
        {
            this.SkipSpace();
            if (!this.TryRead(c))
                throw this.Error(this.AtEnd ? $"Expected \"{c}\" before the end of the plan." : $"Expected \"{c}\", not \"{this.Current}\".");
        }
        private void ExpectEnd() => this.Expect(';');

        private void SkipSpace()
        {
            while (!this.AtEnd && char.IsWhiteSpace(this.Current))
                this.position++;
        }

        /// <summary>Skips white space and comments; returns the "##" description lines met, if any.</summary>
        private string SkipTrivia(bool topLevel)
        {
            List<string> description = null;
            while (true)
            {
                this.SkipSpace();
                if (this.AtEnd || this.Current != '#')
                    break;
                int end = this.text.IndexOf('\n', this.position);
                if (end < 0)
                    end = this.text.Length;
                var line = this.text.Substring(this.position, end - this.position);
                this.position = end;

                if (line.StartsWith("##AH:", StringComparison.Ordinal))
                {
                    if (topLevel)
                        this.Headers.Add(line.Substring(5).Trim());
                }
                else if (line.StartsWith("##", StringComparison.Ordinal))
                {
                    var content = line.Substring(2);
                    (description ??= new List<string>()).Add(content.StartsWith(" ", StringComparison.Ordinal) ? content.Substring(1) : content);
                }
            }
            return description == null ? null : string.Join("\n", description);
        }

        private int LineNumber
        {
            get
            {
                int line = 1;
                for (int i = 0; i < this.position && i < this.text.Length; i++)
                {
                    if (this.text[i] == '\n')
                        line++;
                }
                return line;
            }
        }

        private SyntaxException Error(string message) => new SyntaxException(this.LineNumber, message);

        public sealed class SyntaxException : Exception
        {
            public SyntaxException(int lineNumber, string message)
                : base(message)
            {
                this.LineNumber = lineNumber;
            }

            public int LineNumber { get; }
        }
    }
}
