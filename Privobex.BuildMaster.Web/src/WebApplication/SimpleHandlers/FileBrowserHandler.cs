/*
 * Lists the directories, and optionally the files, at a path on a server's agent as JSON for a
 * file picker. The request names the server by ID. When server restrictions are enforced, the
 * caller must hold at least one task from the tasks table, as checked by GrantedAtLeastViewAccess.
 * An agent is created for the server and disposed after the response is written. The root path is
 * answered with the machine's drives when the agent supports remote method calls; otherwise the
 * file-operations listing is used. A nested handler returns every server's ID and name so a server
 * can be chosen.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Web;
using Privobex.BuildMaster.Data;
using Tables = Privobex.BuildMaster.Data.Tables;
using Privobex.BuildMaster.Extensibility.Agents;
using Privobex.BuildMaster.Web.Security;
using Privobex.Security;
using Privobex.Web.Handlers;
using Privobex.Web.PageFree;
using Privobex.Agents;
using Privobex.IO;
using Newtonsoft.Json;

namespace Privobex.BuildMaster.Web.WebApplication.SimpleHandlers
{
    [CanonicalUrl("/_h/file-browser")]
    internal sealed class FileBrowserHandler : SimpleAsyncHandler
    {
        /// <summary>
        /// Holding any one of these tasks allows browsing. A checkTarget of true means the task is
        /// checked against the specific server; false means only a system-level grant counts.
        /// </summary>
        private static IList<(BuildMasterSecuredTask task, bool checkTarget)> tasks = new[]
        {
            (BuildMasterSecuredTask.AddServers, false),
            (BuildMasterSecuredTask.ManageServers, false),
            (BuildMasterSecuredTask.ManageServerCredentials, false),
            (BuildMasterSecuredTask.ViewServers, false),
            (BuildMasterSecuredTask.EditServerEnvironmentLinks, true),
            (BuildMasterSecuredTask.AddApplications, true),
            (BuildMasterSecuredTask.ManageApplications, true),
            (BuildMasterSecuredTask.ViewApplications, true),
            (BuildMasterSecuredTask.ManageApplicationSecurity, true),
            (BuildMasterSecuredTask.ExecuteExtensions, true),
            (BuildMasterSecuredTask.ScanServerSoftware, true),
            (BuildMasterSecuredTask.ExecuteScriptAgent, true),
            (BuildMasterSecuredTask.ExecuteScriptRemote, true),
            (BuildMasterSecuredTask.ExecuteScriptConfiguration, true),
            (BuildMasterSecuredTask.ManageConfigFiles, true),
            (BuildMasterSecuredTask.ViewWindowsServices, true),
            (BuildMasterSecuredTask.ViewIISSites, true)
        };

        protected override string ResponseContentType => "application/json";

        protected override async System.Threading.Tasks.Task ProcessRequestAsync(HttpContext context)
        {
            // A missing path defaults to the root "/".
            string path = context.Request.Form["path"].CoalesceString("/");
            int? serverId = context.Request.Form["serverId"].ParseInt();
            if (!serverId.HasValue)
                throw new HttpException(400, "ServerId parameter is not a valid integer.");

            // Takes the first row of the server lookup; when there is no row the request fails
            // with 400, not 404.
            var server = (await new DB.Context(false).Servers_GetServerAsync(serverId)).Servers.FirstOrDefault();
            if (server == null)
                throw new HttpException(400, $"Server (ID={serverId}) was not found.");

            if (BuildMasterConfig.Agents.EnforceServerRestrictions)
            {
                if (!GrantedAtLeastViewAccess(server.Server_Id))
                {
                    throw new HttpException(403, $"Not permitted to browse paths on server (ID={serverId}). " +
                        "Either have an administrator disable \"Agents.EnforceServerRestrictions\", or grant at " +
                        "least one of the following task attributes at the system level or to an environment that " +
                        "contains this server: " + string.Join(", ", tasks.Select(t => t.task.ToString())));
                }
            }

            // Files are included only when the files field is "true" in any letter case; otherwise
            // only directories are returned.
            var filesAndDirectories = string.Equals(context.Request.Form["files"], "true", StringComparison.OrdinalIgnoreCase);
            // A path made only of whitespace is also treated as the root.
            if (string.IsNullOrWhiteSpace(path))
                path = "/";

            using (var agent = CreateAgent(server))
            {
                var fileOps = agent.GetService<IFileOperationsExecuter>();

                // If we're displaying the root, we need to grab the drives in a special manner
                // since the file system connector may not be able to look up the root.
                object data = null;
                if (path == "/")
                {
                    var remoteMethodExecuter = agent.TryGetService<IRemoteMethodExecuter>();
                    if (remoteMethodExecuter != null)
                    {
                        // Runs DriveInfo.GetDrives on the remote side. Each drive name serves as
                        // both name and path, and these entries carry no type field.
                        data = (await remoteMethodExecuter.InvokeFuncAsync(DriveInfo.GetDrives))
                            .Select(e => new { name = e.Name, path = e.Name, isDir = true });
                    }
                }

                // Reached for any non-root path, and for the root when the agent offers no remote
                // method executer.
                if (data == null)
                    data = ( await fileOps.GetFileSystemInfosAsync( path, MaskingContext.Default ) ).Where(e => filesAndDirectories || e is SlimDirectoryInfo)
                            .Select(e => new { name = e.Name, path = e.FullName, isDir = e is SlimDirectoryInfo, type = e is SlimFileInfo ? "file" : "default" });

                var serializer = JsonSerializer.CreateDefault();
                serializer.Serialize(context.Response.Output, data);
            }
        }

        /// <summary>
        /// Walks the tasks in order and returns true at the first granted one, so a user with any
        /// single listed task passes; it returns false only when none is granted.
        /// </summary>
        private static bool GrantedAtLeastViewAccess(int serverId)
        {
            foreach (var tuple in tasks)
            {
                if (tuple.checkTarget)
                {
                    if (WebUserContext.CanPerformTask(tuple.task, serverId: serverId))
                        return true;
                }
                else
                {
                    if (WebUserContext.CanPerformTask(tuple.task))
                        return true;
                }
            }
            return false;
        }
        private static BuildMasterAgent CreateAgent(Tables.Servers serverInfo) => BuildMasterAgent.Create(serverInfo);

        [CanonicalUrl("/_h/file-browser/servers")]
        private sealed class ServerListHandler : SimpleAsyncHandler
        {
            protected override string ResponseContentType => "application/json";

            /// <summary>
            /// Returns every server as an array of objects with id and name.
            /// </summary>
            protected override async System.Threading.Tasks.Task ProcessRequestAsync(HttpContext context)
            {
                var servers = await new DB.Context(false).Servers_GetServersAsync();
                var serializer = JsonSerializer.CreateDefault();
                serializer.Serialize(context.Response.Output, servers.Select(s => new { id = s.Server_Id, name = s.Server_Name }));
            }
        }
    }
}
