/*
 * Supplies application names as suggestion values, taken from the in-memory application cache
 * rather than a database query.
 */
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using Privobex.BuildMaster.Data;
using Privobex.BuildMaster.Data.Tables;
using Privobex.Extensibility;
using Privobex.Web;

#nullable enable

namespace Privobex.BuildMaster.Extensibility
{
    internal sealed class ApplicationNameSuggestionProvider : ISuggestionProvider
    {
        /// <summary>
        /// The cached list is projected to names and wrapped with ToAsyncEnumerable, so nothing is
        /// awaited.
        /// </summary>
        public IAsyncEnumerable<string> GetSuggestionsAsync(IComponentConfiguration config, CancellationToken cancellationToken)
            => ApplicationCache.GetApplications(false).Select(a => a.Application_Name).ToAsyncEnumerable();
    }
}
