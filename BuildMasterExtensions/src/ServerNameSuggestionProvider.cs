/*
 * Suggests server names by awaiting Servers_GetServersAsync with a false YNIndicator and yielding
 * each Server_Name in query order. The configuration is not read. ConfigureAwait(false) lets the
 * iterator resume without the caller's synchronization context, and names stream only after the
 * whole list has arrived.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using Privobex.BuildMaster.Data;
using Privobex.BuildMaster.Files;
using Privobex.BuildMaster.Web;
using Privobex.BuildMaster.Web.Controls.Plugins;
using Privobex.Extensibility;
using Privobex.Serialization;
using Privobex.Web;
using Privobex.BuildMaster.Data.Tables;
using Privobex.Data;
using Privobex.Web.Controls.SimpleHtml;
using System.Runtime.CompilerServices;

namespace Privobex.BuildMaster.Extensibility
{
    internal sealed class ServerNameSuggestionProvider : ISuggestionProvider
    {
        public async IAsyncEnumerable<string> GetSuggestionsAsync(IComponentConfiguration config, [EnumeratorCancellation] CancellationToken cancellationToken)
        {
            var servers = await DB.Servers_GetServersAsync((YNIndicator)false).ConfigureAwait(false);
            foreach(var server in servers)
                yield return server.Server_Name;
        }
    }
}
