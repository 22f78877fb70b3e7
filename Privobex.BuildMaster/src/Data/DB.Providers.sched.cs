using System.Data;
using System.Linq;
using System.Threading.Tasks;
using Privobex.Data;

namespace Privobex.BuildMaster.Data
{
    public static partial class DB
    {
        public sealed partial class Context
        {
            /// <summary>The provider with the id; null when there is none.</summary>
            public async Task<Tables.Providers> Providers_GetProviderAsync(int? Provider_Id)
                => (await this.ExecuteTableAsync<Tables.Providers>("Providers_GetProvider", [new("@Provider_Id", DbType.Int32, 0, ParameterDirection.Input, Provider_Id)]).ConfigureAwait(false)).FirstOrDefault();
        }
    }
}
