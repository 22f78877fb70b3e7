/*
 * Static sync and async wrappers pass an optional owner indicator to the default context's dbo
 * check and return its nullable indicator unchanged.
 */
using System;
using System.Threading.Tasks;

namespace Privobex.BuildMaster.Data
{
    public static partial class DB
    {
        public static System.Nullable<Privobex.Data.YNIndicator> CheckSqlServerDbo(System.Nullable<Privobex.Data.YNIndicator> IsOwner_Indicator = null)
        {
            return Context.Default.CheckSqlServerDbo(IsOwner_Indicator);
        }
        public static System.Threading.Tasks.Task<System.Nullable<Privobex.Data.YNIndicator>> CheckSqlServerDboAsync(System.Nullable<Privobex.Data.YNIndicator> IsOwner_Indicator = null)
        {
            // Hands back the context's task without awaiting it, so callers observe its completion
            // and faults directly.
            return Context.Default.CheckSqlServerDboAsync(IsOwner_Indicator);
        }
    }
}
