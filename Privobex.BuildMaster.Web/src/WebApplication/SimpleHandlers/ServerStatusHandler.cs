/*
 * Serves /server-status-updates as a JSON array. Each entry gives a server's id, status name and
 * status image HTML. It covers one server when serverId is in the query string, and otherwise
 * every server that Environments_GetServers returns. Nothing is written when no user context is
 * available or no server is collected.
 */
using System.Collections.Generic;
using System.Linq;
using System.Web;
using Privobex.BuildMaster.Data;
using Privobex.BuildMaster.Data.Tables;
using static Privobex.BuildMaster.Util;
using Privobex.BuildMaster.Web;
using Privobex.BuildMaster.Web.Controls;
using Privobex.BuildMaster.Web.Security;
using Privobex.Web.PageFree;

namespace Privobex.BuildMaster.Web.WebApplication.SimpleHandlers
{
    [CanonicalUrl("/server-status-updates")]
    internal sealed class ServerStatusHandler : IHttpHandler
    {
        /// <summary>
        /// The handler keeps no fields, so one instance can serve many requests.
        /// </summary>
        public bool IsReusable => true;

        public void ProcessRequest(HttpContext context)
        {
            if (!WebUserContext.IsAvailable)
                return;

            // When this has no value, GetServers enumerates all servers instead of a single one.
            int? serverId = Int.ParseN(context.Request.QueryString["serverId"]);
            var statuses = new List<object>();
            var servers = this.GetServers(serverId);

            foreach (var server in servers)
            {
                statuses.Add(new
                {
                    id = server.Server_Id,
                    statusName = Privobex.BuildMaster.Data.Domains.ServerStatus.GetName(server.ServerStatus_Code),
                    statusHtml = new StatusImg { Status = Privobex.BuildMaster.Web.Controls.ServerStatus.GetStatusImageStatus(server.ServerStatus_Code, true) }.ToString()
                });
            }

            // An empty list writes no body at all rather than an empty JSON array.
            if (statuses.Count == 0)
                return;

            JavaScript.WriteJson(context.Response.Output, statuses.ToArray());
        }

        /// <summary>
        /// Runs as a lazy iterator, so the stored procedure executes only when the loop above
        /// starts enumerating. With an id, First throws if no server row comes back, so an empty
        /// list can only occur in the all-servers branch.
        /// </summary>
        private IEnumerable<Privobex.BuildMaster.Data.Tables.Servers> GetServers(int? serverId)
        {
            if (serverId.HasValue)
            {
                yield return StoredProcs.Environments_GetServer(serverId).Execute().Servers.First();
            }
            else
            {
                foreach (var server in StoredProcs.Environments_GetServers("N").Execute())
                    yield return server;
            }
        }
    }
}
