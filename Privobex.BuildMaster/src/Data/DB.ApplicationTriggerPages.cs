using System.Data;
using Privobex.Data;

namespace Privobex.BuildMaster.Data
{
    /// <summary>
    /// The application's webhook and repository monitor pages, which list them asynchronously.
    /// </summary>
    public static partial class DB
    {
        public sealed partial class Context
        {
            /// <summary>The repository monitors (the active ones unless inactive ones are asked for too), by name.</summary>
            public Task<IList<Tables.RepositoryMonitors_Extended>> RepositoryMonitors_GetRepositoryMonitorsAsync(YNIndicator? IncludeInactive_Indicator = null)
                => this.ExecuteTableAsync<Tables.RepositoryMonitors_Extended>("RepositoryMonitors_GetRepositoryMonitors", [new("@IncludeInactive_Indicator", DbType.AnsiStringFixedLength, -1, ParameterDirection.Input, IncludeInactive_Indicator)]);

            /// <summary>The webhooks (the active ones unless inactive ones are asked for too), by name.</summary>
            public Task<IList<Tables.Webhooks_Extended>> Webhooks_GetWebhooksAsync(YNIndicator? IncludeInactive_Indicator = null)
                => this.ExecuteTableAsync<Tables.Webhooks_Extended>("Webhooks_GetWebhooks", [new("@IncludeInactive_Indicator", DbType.AnsiStringFixedLength, -1, ParameterDirection.Input, IncludeInactive_Indicator)]);
        }
    }
}
