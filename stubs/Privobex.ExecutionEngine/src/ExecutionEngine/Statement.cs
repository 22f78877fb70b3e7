// Replacement for the maker's Privobex.ExecutionEngine library: only the members this product calls.
using System;
using System.Collections.Generic;
using System.Linq;

namespace Privobex.ExecutionEngine
{
    /// <summary>
    /// A statement of a plan. Its <see cref="Description"/> is written as "##" lines just above it.
    /// </summary>
    public abstract class Statement
    {
        private protected Statement()
        {
        }

        public string Description { get; set; }
        /// <summary>The line the statement starts on, when it came from the compiler.</summary>
        internal int? LineNumber { get; set; }
        /// <summary>The blocks this statement holds, in order.</summary>
        internal virtual IEnumerable<ScopedStatementBlock> GetChildBlocks() => Enumerable.Empty<ScopedStatementBlock>();

        public void Write(ScriptWriter writer)
        {
            if (writer == null)
                throw new ArgumentNullException(nameof(writer));
            writer.WriteDescription(this.Description);
            this.WriteStatement(writer);
        }
        private protected abstract void WriteStatement(ScriptWriter writer);

        public override string ToString()
        {
            using (var text = new System.IO.StringWriter())
            {
                this.Write(new ScriptWriter(text));
                return text.ToString();
            }
        }

        public static ActionStatement Action(QualifiedName actionName, IReadOnlyDictionary<string, string> arguments = null, IEnumerable<string> positionalArguments = null) => new ActionStatement(actionName, arguments, positionalArguments);
        /// <summary>A set statement; a bare name ("x") is taken as the scalar "$x".</summary>
        public static AssignVariableStatement AssignVariable(string variableName, string value) => new AssignVariableStatement(RuntimeVariableName.TryParse(variableName) ?? RuntimeVariableName.Parse("$" + variableName), value);
        /// <summary>
        /// A block; with a retry count it runs under "with retry = n", and with a failure block any
        /// failure of the (retried) block runs that block instead ("try ... catch").
        /// </summary>
        public static Statement Block(ScopedStatementBlock body, ScopedStatementBlock onFailure = null, int? retryCount = null)
        {
            body = body ?? new ScopedStatementBlock();
            Statement result = retryCount > 0
                ? new ExecutionDirectiveStatement(new Dictionary<string, string> { ["retry"] = retryCount.Value.ToString(System.Globalization.CultureInfo.InvariantCulture) }, body)
                : new AnonymousBlockStatement(body);
            if (onFailure != null)
                result = new TryStatement(retryCount > 0 ? new ScopedStatementBlock(result) : body, onFailure);
            return result;
        }
        public static PredicateStatement Predicate(Privobex.ExecutionEngine.Predicate predicate, ScopedStatementBlock trueBlock, ScopedStatementBlock falseBlock = null) => new PredicateStatement(predicate, trueBlock, falseBlock);
        public static SetContextStatement SetContext(string contextType, string contextValue, ScopedStatementBlock body) => new SetContextStatement(contextType, contextValue, body);
        public static WarnStatement Warn() => new WarnStatement();
    }
}
