// Replacement for the maker's Privobex.ExecutionEngine library: only the members this product calls.
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;
using Privobex.ExecutionEngine.Parser.Processor;

namespace Privobex.ExecutionEngine.Parser
{
    /// <summary>
    /// Compiles plan text into a statement tree. The plan language, statement by statement:
    /// <code>
    /// ##AH:Header text            (a header of the plan, at the top)
    /// # comment                   (ignored)
    /// ## description              (describes the statement below; several lines allowed)
    /// Namespace::Operation-Name positional "quoted value" (Argument: value, Output => $var);
    /// Log-Information text;       (also Log-Debug, Log-Warning, Log-Error)
    /// set $x = value;  set local $x = value;  set global $x = value;
    /// { ... }                     (a block)
    /// for server name { ... }     (also directory, role, ...: a block property)
    /// foreach server in @list { ... }     foreach $item in @list { ... }
    /// with retry = 3, async = group { ... }
    /// if $a == b &amp;&amp; ($c != d || !$flag) { ... } else { ... }
    /// try { ... } catch { ... }
    /// module Name&lt;$in, $opt = x, out $result&gt; { ... }      call Name(in: v, result => $r);
    /// await;  warn;  error;  fail;  throw;
    /// </code>
    /// Values are bare words, double-quoted text (a grave accent ` keeps the next character, so `"
    /// is a quote) or swim strings (&gt;&gt; text, which may span lines &gt;&gt;); their $variable and
    /// $Function(...) expansions are read when the plan runs.
    /// </summary>
    public static class Compiler
    {
        /// <summary>Raised for each statement of a plan that parsed; handlers report errors on the arguments.</summary>
        public static event EventHandler<ValidateStatementEventArgs> GlobalValidateStatement;

        public static ScriptProcessorOutput CompileText(string script)
        {
            var parser = new ScriptParser(script ?? string.Empty);
            ScopedStatementBlock block;
            try
            {
                block = parser.ParsePlan();
            }
            catch (ScriptParser.SyntaxException ex)
            {
                return new ScriptProcessorOutput(null, new[] { new ScriptErrorInfo(ScriptErrorLevel.Error, ex.LineNumber, ex.Message) }, parser.Headers);
            }

            var errors = new List<ScriptErrorInfo>();
            var handlers = GlobalValidateStatement;
            if (handlers != null)
                Validate(block, handlers, errors);

            return new ScriptProcessorOutput(errors.Count == 0 ? block : null, errors, parser.Headers);
        }
        public static ScriptProcessorOutput Compile(TextReader reader)
        {
            if (reader == null)
                throw new ArgumentNullException(nameof(reader));
            return CompileText(reader.ReadToEnd());
        }
        public static ScriptProcessorOutput Compile(Stream stream)
        {
            if (stream == null)
                throw new ArgumentNullException(nameof(stream));
            using (var reader = new StreamReader(stream, Encoding.UTF8, true, 4096, true))
                return Compile(reader);
        }

        private static void Validate(ScopedStatementBlock block, EventHandler<ValidateStatementEventArgs> handlers, List<ScriptErrorInfo> errors)
        {
            foreach (var template in block.Templates.Values)
                Validate(template.Body, handlers, errors);

            foreach (var statement in block.Statements)
            {
                var args = new ValidateStatementEventArgs(statement);
                handlers(null, args);
                foreach (var error in args.Errors)
                    errors.Add(new ScriptErrorInfo(ScriptErrorLevel.Error, statement.LineNumber, error));

                foreach (var child in statement.GetChildBlocks())
                    Validate(child, handlers, errors);
            }
        }
    }
}
