/*
 * Suggests database connection names for one application. It yields nothing unless the
 * configuration also acts as a resource resolution context with an application id. Otherwise it
 * awaits that application's connections and streams each name in the order returned.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using Privobex.BuildMaster;
using Privobex.BuildMaster.Files;
using Privobex.BuildMaster.Web;
using Privobex.BuildMaster.Web.Controls.Plugins;
using Privobex.Extensibility;
using Privobex.Extensibility.SecureResources;
using Privobex.Serialization;
using Privobex.Web;
using Privobex.BuildMaster.Data.Tables;
using Privobex.BuildMaster.Data;
using Privobex.Web.Controls.SimpleHtml;
using System.Runtime.CompilerServices;

namespace Privobex.BuildMaster.Extensibility
{
    internal sealed class DatabaseConnectionNameSuggestionProvider : ISuggestionProvider
    {
        public async IAsyncEnumerable<string> GetSuggestionsAsync(IComponentConfiguration config, [EnumeratorCancellation] CancellationToken cancellationToken)
        {
            // Both tests must pass: a configuration that is not a context, or a null
            // ApplicationId, ends the sequence empty before any query is made.
            if(config is not IResourceResolutionContext context || context.ApplicationId is not int applicationId)
                yield break;

            var connections = await DB.DatabaseConnections_GetConnectionsAsync(applicationId).ConfigureAwait(false);
            foreach(var connection in connections)
                yield return connection.DatabaseConnection_Name;
        }
    }
}
