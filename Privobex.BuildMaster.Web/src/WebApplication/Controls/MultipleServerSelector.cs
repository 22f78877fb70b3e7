/*
 * Lets the user pick servers as tags by name and returns the chosen servers' ids as
 * comma-separated text. One database query supplies both the tag list and a name-to-id map, and
 * the map translates selected names back to ids.
 */
using System.Collections.Generic;
using System.Linq;
using Privobex.BuildMaster.Data;
using Privobex.BuildMaster.Data.Tables;
using Privobex.Web.Controls;

namespace Privobex.BuildMaster.Web.WebApplication.Controls
{
    internal sealed class MultipleServerSelector : TagTextBox
    {
        private readonly IDictionary<string, int> serverNameToIdMap;

        public MultipleServerSelector(IEnumerable<global::Privobex.BuildMaster.Data.Tables.Servers> selectedServers = null, bool includeInactive = false)
        {
            var servers = DB.Servers_GetServers(includeInactive);
            this.Tags = servers.Select(s => s.Server_Name);
            if (selectedServers != null)
                this.SelectedTags.AddRange(selectedServers.Select(s => s.Server_Name));
            this.DefaultText = "Select servers...";
            // ToDictionary throws on duplicate server names, so names must be unique in the query
            // result.
            this.serverNameToIdMap = servers.ToDictionary(s => s.Server_Name, s => s.Server_Id);
        }

        public string SelectedServerIdsCsv
        {
            // Each selected tag must be a name from the loaded list; any other tag throws
            // KeyNotFoundException.
            get { return string.Join(",", this.SelectedTags.Select(tag => this.serverNameToIdMap[tag].ToString())); }
        }
    }
}
