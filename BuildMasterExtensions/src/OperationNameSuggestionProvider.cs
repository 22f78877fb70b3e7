/*
 * Suggests script names for each registered operation component that declares a script alias. The
 * names are sorted by their full text. Components without an alias are skipped.
 */
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Threading;
using Privobex.ExecutionEngine;
using Privobex.Extensibility;
using Privobex.Extensibility.Operations;
using Privobex.Web;

namespace Privobex.BuildMaster.Extensibility;

internal sealed class OperationNameSuggestionProvider : ISuggestionProvider
{
    public IAsyncEnumerable<string> GetSuggestionsAsync(Privobex.Extensibility.IComponentConfiguration config, CancellationToken cancellationToken)
    {
        // The query runs synchronously over the registered components and is only wrapped as an
        // async sequence.
        return Privobex.EnumerableExtensions.ToAsyncEnumerable(
            from c in (from ext in ExtensionsManager.GetComponentsByBaseClass<Operation>()
                       select new
                       {
                           Component = ext,
                           Alias = ext.ComponentType.GetCustomAttribute<ScriptAliasAttribute>()?.Alias
                       })
            where c.Alias != null
            let nsAttr = c.Component.ComponentType.GetCustomAttribute<ScriptNamespaceAttribute>() ?? c.Component.ComponentType.Assembly.GetCustomAttribute<ScriptNamespaceAttribute>()
            let unqualified = nsAttr?.PreferUnqualified == true
            let fullName = new QualifiedName(c.Alias, unqualified ? null : nsAttr?.Namespace).ToString()
            orderby fullName
            select fullName);
    }
}
