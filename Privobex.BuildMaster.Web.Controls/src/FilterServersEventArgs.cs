/*
 * Carries a server sequence and an environment-server sequence as event data. Handlers can replace
 * Servers through its public setter, while EnvironmentServers is fixed by the internal
 * constructor.
 */
using System;
using System.Collections.Generic;
using Privobex.BuildMaster.Data.Tables;

namespace Privobex.BuildMaster.Web.Controls
{
    [Undisclosed]
    public sealed class FilterServersEventArgs : EventArgs
    {
        internal FilterServersEventArgs(IEnumerable<Data.Tables.Servers> servers, IEnumerable<EnvironmentServers_Extended> environmentServers)
        {
            this.Servers = servers;
            this.EnvironmentServers = environmentServers;
        }

        public IEnumerable<Data.Tables.Servers> Servers { get; set; }
        public IEnumerable<EnvironmentServers_Extended> EnvironmentServers { get; private set; }
    }
}
