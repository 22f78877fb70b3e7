using System.Data;
using Privobex.Data;

namespace Privobex.BuildMaster.Data
{
    /// <summary>
    /// Server groups and pools (the older way to run an action on several servers), as the server
    /// group pages read and write them.
    /// </summary>
    public static partial class DB
    {
        public static IList<Tables.Servers> Servers_GetServersInGroup(int? ServerGroup_Id, YNIndicator? IncludeInactive_Indicator = null) => Context.Default.Servers_GetServersInGroup(ServerGroup_Id, IncludeInactive_Indicator).ToList();

        /// <summary>
        /// The older form, which also takes the server's type (a group or a pool) and, for a group,
        /// the ids of its servers (the remaining older arguments have no column here); returns the id.
        /// </summary>
        public static int? Servers_CreateOrUpdateServer(string Server_Name, string Agent_Configuration, YNIndicator? Active_Indicator, string ServerType_Code, string Locale_Name, string EnvironmentIds_Csv, string ServerIds_Csv, string Server_Notes, YNIndicator? VersionControlAgentOnly_Indicator, int? Server_Id)
        {
            var id = Servers_CreateOrUpdateServer(Server_Name, Agent_Configuration, Active_Indicator, EnvironmentIds_Csv: EnvironmentIds_Csv, Server_Id: Server_Id);
            Context.Default.Servers_SetServerType(id, ServerType_Code);
            if (ServerIds_Csv != null)
                StoredProcs.Environments_UpdateServerGroupServers(id, ServerIds_Csv).Execute();
            return id;
        }

        public sealed partial class Context
        {
            public IEnumerable<Tables.Servers> Servers_GetServersInGroup(int? ServerGroup_Id, YNIndicator? IncludeInactive_Indicator)
                => this.EnumerateTable<Tables.Servers>("Servers_GetServersInGroup", [IdArg("@ServerGroup_Id", ServerGroup_Id), new("@IncludeInactive_Indicator", DbType.AnsiStringFixedLength, -1, ParameterDirection.Input, IncludeInactive_Indicator)]);

            public void Servers_SetServerType(int? Server_Id, string ServerType_Code)
                => this.ExecuteNonQuery("Servers_SetServerType", [IdArg("@Server_Id", Server_Id), new("@ServerType_Code", DbType.AnsiStringFixedLength, 1, ParameterDirection.Input, ServerType_Code ?? "S")]);
        }
    }
}
