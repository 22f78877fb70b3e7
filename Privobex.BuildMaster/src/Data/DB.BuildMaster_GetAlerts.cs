/*
 * Wraps one XML value as an in-and-out parameter for an alerts query.
 */
namespace Privobex.BuildMaster.Data
{
    /// <summary>
    /// Contains functions for accessing the database.
    /// </summary>
    public static partial class DB
    {
        public sealed partial class Context : global::Privobex.BuildMaster.Data.BuildMasterDatabaseContext
        {
            private static partial class ArgFactory
            {
                public static global::Privobex.Data.GenericDbParameter[] BuildMaster_GetAlerts(string Alerts_Xml = default)
                {
                    return new global::Privobex.Data.GenericDbParameter[]
                    {
                        new global::Privobex.Data.GenericDbParameter("@Alerts_Xml", global::System.Data.DbType.Xml, -1, global::System.Data.ParameterDirection.InputOutput, Alerts_Xml),
                    };
                }
            }
        }
    }
}
