/*
 * Suggests change script group names for the application being edited. Outside a BuildMaster
 * editor context it yields nothing. Otherwise it loads the application's change scripts and yields
 * each non-blank group name once.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Threading;
using Privobex.BuildMaster.Data;
using Privobex.Extensibility;
using Privobex.Web;

namespace Privobex.BuildMaster.Extensibility.Operations.Database;

public class ChangeScriptGroupSuggestionProvider : ISuggestionProvider
{
    public async IAsyncEnumerable<string> GetSuggestionsAsync(IComponentConfiguration config, [EnumeratorCancellation] CancellationToken cancellationToken)
    {
        if (config.EditorContext is not IBuildMasterContext context)
            yield break;

        var scripts = await DB.DatabaseChangeScripts_GetChangeScriptsAsync(context.ApplicationId, null, null, null);
        // Distinct uses ordinal string equality, so names differing only in case, such as "Core"
        // and "core", are both suggested.
        foreach (var name in scripts.Select(s => s.Group_Name).Where(s => !string.IsNullOrWhiteSpace(s)).Distinct())
        {
            yield return name;
        }
    }
}
