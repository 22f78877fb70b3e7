using System.Data;
using Privobex.Data;

namespace Privobex.BuildMaster.Data
{
    /// <summary>
    /// The provider pages of the administration: one provider by id, its deletion, and the list of
    /// one type with the older call's server and internal filters.
    /// </summary>
    public static partial class DB
    {
        public static Tables.Providers Providers_GetProvider(int Provider_Id) => Context.Default.Providers_GetProvider(Provider_Id);
        public static void Providers_DeleteProvider(int Provider_Id) => Context.Default.Providers_DeleteProvider(Provider_Id);
        /// <summary>The providers of the type (all types when null), of the server when one is given, and internal or not as the indicator says when it is given.</summary>
        public static IList<Tables.Providers> Providers_GetProviders(string ProviderType_Code, int? ExecuteOn_Server_Id, string Internal_Indicator)
            => Context.Default.Providers_GetProviders(ProviderType_Code)
                .Where(p => ExecuteOn_Server_Id == null || p.ExecuteOn_Server_Id == ExecuteOn_Server_Id)
                .Where(p => Internal_Indicator == null || p.Internal_Indicator == (Internal_Indicator == Domains.YN.Yes))
                .ToList();

        public sealed partial class Context
        {
            public Tables.Providers Providers_GetProvider(int Provider_Id)
                => this.EnumerateTable<Tables.Providers>("Providers_GetProvider", [new("@Provider_Id", DbType.Int32, 0, ParameterDirection.Input, Provider_Id)]).FirstOrDefault();
            public void Providers_DeleteProvider(int Provider_Id)
                => this.ExecuteNonQuery("Providers_DeleteProvider", [new("@Provider_Id", DbType.Int32, 0, ParameterDirection.Input, Provider_Id)]);
        }
    }
}
