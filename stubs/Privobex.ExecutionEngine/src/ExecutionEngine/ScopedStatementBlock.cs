// Replacement for the maker's Privobex.ExecutionEngine library: only the members this product calls.
using System;
using System.Collections.Generic;
using System.Linq;

namespace Privobex.ExecutionEngine
{
    /// <summary>
    /// A list of statements that runs in a scope of its own; a whole plan is one, and at that level it
    /// also holds the plan's modules (named templates), by name without case.
    /// </summary>
    public sealed class ScopedStatementBlock
    {
        public ScopedStatementBlock()
            : this(Enumerable.Empty<Statement>())
        {
        }
        public ScopedStatementBlock(params Statement[] statements)
            : this((IEnumerable<Statement>)statements)
        {
        }
        public ScopedStatementBlock(IEnumerable<Statement> statements)
            : this(statements, null)
        {
        }
        public ScopedStatementBlock(IEnumerable<Statement> statements, IEnumerable<NamedTemplate> templates)
        {
            this.Statements = (statements ?? Enumerable.Empty<Statement>()).Where(s => s != null).ToList().AsReadOnly();
            var byName = new Dictionary<string, NamedTemplate>(StringComparer.OrdinalIgnoreCase);
            foreach (var template in templates ?? Enumerable.Empty<NamedTemplate>())
            {
                if (byName.ContainsKey(template.Name))
                    throw new ArgumentException($"Module \"{template.Name}\" is defined more than once.", nameof(templates));
                byName.Add(template.Name, template);
            }
            this.Templates = byName;
        }

        public IReadOnlyList<Statement> Statements { get; }
        public IReadOnlyDictionary<string, NamedTemplate> Templates { get; }

        /// <summary>Writes the modules, then the statements, at the writer's current indentation.</summary>
        public void Write(ScriptWriter writer)
        {
            if (writer == null)
                throw new ArgumentNullException(nameof(writer));
            this.WriteContents(writer);
        }

        internal void WriteContents(ScriptWriter writer)
        {
            foreach (var template in this.Templates.Values)
                template.Write(writer);
            foreach (var statement in this.Statements)
                statement.Write(writer);
        }

        public override string ToString()
        {
            using (var text = new System.IO.StringWriter())
            {
                this.Write(new ScriptWriter(text));
                return text.ToString();
            }
        }
    }
}
