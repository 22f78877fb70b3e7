/*
 * Supplies suggestions for a source control provider name by loading the providers of the source
 * control type and returning their names; the configuration argument is not used.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using System.Web;
using Privobex.BuildMaster;
using Privobex.BuildMaster.Data;
using static Privobex.BuildMaster.Data.Domains;
using Privobex.BuildMaster.Extensibility.Providers.SourceControl;
using Privobex.Extensibility;
using Privobex.Web;
using ISuggestionProvider = Privobex.BuildMaster.Web.Controls.ISuggestionProvider;

namespace Privobex.BuildMaster.Extensibility.Operations.SourceControl 
{
    public sealed class SourceControlProviderNameSuggestionProvider : ISuggestionProvider
    {
        async Task<IEnumerable<string>> ISuggestionProvider.GetSuggestionsAsync(IComponentConfiguration config)
        {
            // ConfigureAwait(false) lets the continuation run without returning to the captured
            // context, such as a web request's.
            var names = await (new Privobex.BuildMaster.Data.DB.Context(false)).Providers_GetProvidersAsync(ProviderTypes.SourceControl).ConfigureAwait(false);
            return names.Select(p => p.Provider_Name);
        }
    }
}
