using Privobex.Data;

namespace Privobex.BuildMaster.Data
{
    public static partial class DB
    {
        /// <summary>
        /// The older call, which also says whether inactive environments are returned: the
        /// environments without it are those whose Active_Indicator is set.
        /// </summary>
        public static DB.Outputs.Environments_GetEnvironmentsAndServers Environments_GetEnvironmentsAndServers(YNIndicator? IncludeInactive_Environments_Indicator, YNIndicator? IncludeInactive_Servers_Indicator)
        {
            var result = Environments_GetEnvironmentsAndServers(IncludeInactive_Servers_Indicator);
            if (IncludeInactive_Environments_Indicator == (YNIndicator)Domains.YN.Yes)
                return result;

            return new DB.Outputs.Environments_GetEnvironmentsAndServers
            {
                Environments_Extended = result.Environments_Extended.Where(e => e.Active_Indicator == Domains.YN.Yes).ToList(),
                EnvironmentServers_Extended = result.EnvironmentServers_Extended,
                Servers = result.Servers
            };
        }
    }
}
