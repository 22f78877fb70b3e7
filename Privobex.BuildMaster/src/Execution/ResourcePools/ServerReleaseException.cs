/*
 * Thrown by ReleaseServer; the message reads, for example, "Server 'web1' release failed: Server
 * was not found in BuildMaster".
 */
using System;

namespace Privobex.BuildMaster.Execution.ResourcePools
{
    public sealed class ServerReleaseException : Exception
    {
        public ServerReleaseException(string serverName, string reason)
            : base("Server '" + serverName + "' release failed: " + reason)
        {
        }
    }
}
