using System.Data;
using Privobex.Data;

namespace Privobex.BuildMaster.Data
{
    /// <summary>
    /// Providers of the older extensibility model, as the provider pickers and suggestions list them.
    /// </summary>
    public static partial class DB
    {
        public static IList<Tables.Providers> Providers_GetProviders(string ProviderType_Code) => Context.Default.Providers_GetProviders(ProviderType_Code).ToList();

        public sealed partial class Context
        {
            /// <summary>The providers of the type (a <see cref="Domains.ProviderTypes"/> code), or all of them when it is null, by name.</summary>
            public IEnumerable<Tables.Providers> Providers_GetProviders(string ProviderType_Code)
                => this.EnumerateTable<Tables.Providers>("Providers_GetProviders", [new("@ProviderType_Code", DbType.AnsiStringFixedLength, 1, ParameterDirection.Input, ProviderType_Code)]);

            public Task<IList<Tables.Providers>> Providers_GetProvidersAsync(string ProviderType_Code)
                => this.ExecuteTableAsync<Tables.Providers>("Providers_GetProviders", [new("@ProviderType_Code", DbType.AnsiStringFixedLength, 1, ParameterDirection.Input, ProviderType_Code)]);
        }
    }
}
