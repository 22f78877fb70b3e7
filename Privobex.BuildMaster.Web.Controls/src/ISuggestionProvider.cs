/*
 * Source of candidate strings for a configuration, which the suggestable editor then filters by
 * prefix.
 */
using System.Collections.Generic;
using System.Threading.Tasks;
using Privobex.BuildMaster.Extensibility;
using Privobex.Extensibility;

namespace Privobex.BuildMaster.Web.Controls
{
    public interface ISuggestionProvider
    {
        Task<IEnumerable<string>> GetSuggestionsAsync(IComponentConfiguration config);
    }
}
