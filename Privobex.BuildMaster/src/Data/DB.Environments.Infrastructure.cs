using System.Data;
using Privobex.Data;

namespace Privobex.BuildMaster.Data
{
    /// <summary>
    /// Environments as the infrastructure pages delete them: marked inactive (so they can be undeleted) or purged.
    /// </summary>
    public static partial class DB
    {
        public static void Environments_DeleteEnvironment(int? Environment_Id, YNIndicator? Purge_Indicator) => Context.Default.Environments_DeleteEnvironment(Environment_Id, Purge_Indicator);
        public static void Environments_UndeleteEnvironment(int? Environment_Id) => Context.Default.Environments_UndeleteEnvironment(Environment_Id);

        public sealed partial class Context
        {
            public void Environments_DeleteEnvironment(int? Environment_Id, YNIndicator? Purge_Indicator)
                => this.ExecuteNonQuery(
                    "Environments_DeleteEnvironment",
                    [
                        new("@Environment_Id", DbType.Int32, -1, ParameterDirection.Input, Environment_Id),
                        new("@Purge_Indicator", DbType.AnsiStringFixedLength, 1, ParameterDirection.Input, Purge_Indicator)
                    ]);

            public void Environments_UndeleteEnvironment(int? Environment_Id)
                => this.ExecuteNonQuery("Environments_UndeleteEnvironment", [new("@Environment_Id", DbType.Int32, -1, ParameterDirection.Input, Environment_Id)]);
        }
    }
}
