// Replacement for the maker's Privobex.ExecutionEngine library: only the members this product calls.
using System;
using System.Collections.Generic;
using System.Linq;

namespace Privobex.ExecutionEngine
{
    /// <summary><c>module Name&lt;$in, $opt = x, out $result&gt; { ... }</c>: a block other statements call by name.</summary>
    public sealed class NamedTemplate
    {
        public NamedTemplate(string name, IEnumerable<TemplateArgumentInfo> parameters, ScopedStatementBlock body)
        {
            if (!QualifiedName.IsLegalName(name))
                throw new ArgumentException("Invalid module name: \"" + name + "\".", nameof(name));
            this.Name = name;
            var byName = new Dictionary<string, TemplateArgumentInfo>(StringComparer.OrdinalIgnoreCase);
            foreach (var parameter in parameters ?? Enumerable.Empty<TemplateArgumentInfo>())
                byName[parameter.Name.Name] = parameter;
            this.Parameters = byName;
            this.Body = body ?? new ScopedStatementBlock();
        }

        public string Name { get; }
        /// <summary>By parameter name (without its prefix), in declaration order.</summary>
        public IReadOnlyDictionary<string, TemplateArgumentInfo> Parameters { get; }
        public ScopedStatementBlock Body { get; }

        public void Write(ScriptWriter writer)
        {
            if (writer == null)
                throw new ArgumentNullException(nameof(writer));
            writer.Write("module " + this.Name + (this.Parameters.Count > 0 ? "<" + string.Join(", ", this.Parameters.Values) + ">" : string.Empty));
            writer.WriteBlock(this.Body);
        }
    }
}
