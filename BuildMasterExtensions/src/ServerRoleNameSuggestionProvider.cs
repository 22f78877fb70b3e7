/*
 * Suggests server role names by awaiting ServerRoles_GetServerRolesAsync and yielding each
 * ServerRole_Name in query order. The configuration is not read. ConfigureAwait(false) lets the
 * iterator resume off the caller's synchronization context, and names stream only after the whole
 * list has arrived.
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
    internal sealed class ServerRoleNameSuggestionProvider : ISuggestionProvider
    {
        public async IAsyncEnumerable<string> GetSuggestionsAsync(IComponentConfiguration config, [EnumeratorCancellation] CancellationToken cancellationToken)
        {
            var roles = await DB.ServerRoles_GetServerRolesAsync().ConfigureAwait(false);
            foreach(var role in roles)
                yield return role.ServerRole_Name;
        }
    }
}
