/*
 * Runs the Database_GetInfo stored procedure on this Context and returns its result as a single
 * DatabaseInfo_Extended row, offering only a synchronous call.
 */
using Privobex.Data;

namespace Privobex.BuildMaster.Data
{
    public static partial class DB
    {
        partial class Context
        {
            /// <summary>Calls dbo.Database_GetInfo stored procedure.</summary>
            /// <exception cref="SqlException">SQL server error.</exception>
            public Tables.DatabaseInfo_Extended Database_GetInfo()
            {
                // ExecuteRow maps one result row, and the argument set is built from no caller
                // input.
                return this.ExecuteRow<Tables.DatabaseInfo_Extended>("Database_GetInfo", ArgFactory.Database_GetInfo());
            }
        }
    }
}
