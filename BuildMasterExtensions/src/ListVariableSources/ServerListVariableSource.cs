/*
 * Supplies the names of active servers as the values of a dynamic list variable, optionally
 * limited to the environments named in a comma-separated filter. EnumerateListValuesAsync loads
 * the environment-server rows from DB. It keeps the active rows whose environment passes Matches,
 * and yields each server name once. GetDescription echoes the same filter for display, and a
 * nested provider offers environment names from DB while the filter is being edited.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Threading;
using System.Threading.Tasks;
using Privobex.BuildMaster.Data;
using Privobex.BuildMaster.Data.Tables;
using Privobex.BuildMaster.Extensibility.VariableTemplates;
using Privobex.Documentation;
using Privobex.Extensibility;
using Privobex.Extensibility.VariableTemplates;
using Privobex.Serialization;
using Privobex.Web;

namespace Privobex.BuildMaster.Extensibility.ListVariableSources;

[DisplayName("Servers")]
[Description("Servers configured in BuildMaster, optionally filtered by one or more environments")]
[Category("Infrastructure")]
[PersistFrom("Privobex.BuildMaster.Extensibility.ListeVariableSources.ServerPrivobexListVariableSource,BuildMasterExtensions")]
[PersistFrom("Privobex.BuildMaster.Extensibility.ListVariableSources.ServerPrivobexListVariableSource,BuildMasterExtensions")]
public sealed class ServerListVariableSource : BuildMasterDynamicListVariableType
{
    /// <summary>
    /// Each comma-separated name is compared case-insensitively, and
    /// null or empty means every environment.
    /// </summary>
    [Persistent]
    [DisplayName("Environment filter")]
    [PlaceholderText("Any environment")]
    [SuggestableValue(typeof(EnvironmentNameSuggestionProvider))]
    public string? EnvironmentsFilter { get; set; }
    
    public override async IAsyncEnumerable<string> EnumerateListValuesAsync(VariableTemplateContext context)
    {
        var environmentServers = await DB.Environments_GetEnvironmentsAndServersAsync(false).ConfigureAwait(false);

        // A server assigned to several environments gives one row per environment, so Distinct
        // keeps only its first occurrence, using the default case-sensitive string comparison; for
        // example, with filter "Dev,Test" and web1 in both, web1 is yielded once.
        var serverNames = environmentServers.EnvironmentServers_Extended
            .Where(es => es.Server_Active_Indicator)
            .Where(this.Matches)
            .Select(es => es.Server_Name!)
            .Distinct();

        // The query is lazy, so the filtering and de-duplication run as this loop pulls each name.
        foreach (var serverName in serverNames)
            yield return serverName;
    }
    public override RichDescription GetDescription()
    {
        // A null or empty filter gives a null or zero length here, so both fall through to the
        // all-environments text, matching how Matches treats them.
        if (this.EnvironmentsFilter?.Length > 0)
            return new RichDescription(
                "Servers in ",
                new ListHilite(this.EnvironmentsFilter),
                " environments."
            );

        return new RichDescription("Servers in all environments.");
    }

    /// <summary>
    /// The filter is split again for each row; for example, "Prod, staging" splits into "Prod" and
    /// " staging", and trimming plus the ordinal case-insensitive compare lets a row in environment
    /// "Staging" match.
    /// </summary>
    private bool Matches(EnvironmentServers_Extended es) => string.IsNullOrEmpty(this.EnvironmentsFilter) || this.EnvironmentsFilter.Split(',').Any(f => string.Equals(f.Trim(), es.Environment_Name, StringComparison.OrdinalIgnoreCase));

    /// <summary>
    /// Yields every environment name DB returns, in its order and without filtering, as suggestions
    /// for EnvironmentsFilter.
    /// </summary>
    private sealed class EnvironmentNameSuggestionProvider : ISuggestionProvider
    {
        public async IAsyncEnumerable<string> GetSuggestionsAsync(IComponentConfiguration config, [EnumeratorCancellation] CancellationToken cancellationToken)
        {
            var environments = await DB.Environments_GetEnvironmentsAsync().ConfigureAwait(false);

            foreach (var environment in environments)
                yield return environment.Environment_Name;
        }
    }
}
