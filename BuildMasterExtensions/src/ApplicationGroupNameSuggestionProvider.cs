/*
 * Supplies application group names as suggestion values by loading every group from the database
 * and streaming each group's name.
 */
using System;
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using System.Threading;
using System.Threading.Tasks;
using Privobex.BuildMaster.Data;
using Privobex.BuildMaster.Data.Tables;
using Privobex.Extensibility;
using Privobex.Web;

#nullable enable

namespace Privobex.BuildMaster.Extensibility
{
    internal sealed class ApplicationGroupNameSuggestionProvider : ISuggestionProvider
    {
        public async IAsyncEnumerable<string> GetSuggestionsAsync(IComponentConfiguration config, [EnumeratorCancellation] CancellationToken cancellationToken)
        {
            // The whole group list is awaited before the first name is yielded, and
            // ConfigureAwait(false) lets the loop resume without the caller's context.
            foreach (var appGrp in await DB.ApplicationGroups_GetApplicationGroupsAsync().ConfigureAwait(false))
            {
                yield return appGrp.ApplicationGroup_Name;
            }
        }
    }
}
