using System.Data;
using System.Threading.Tasks;
using Privobex.Data;

namespace Privobex.BuildMaster.Data
{
    /// <summary>
    /// The webhooks, as the application setup and trigger pages list them, and one webhook as its editor reads it.
    /// </summary>
    public static partial class DB
    {
        public static IList<Tables.Webhooks_Extended> Webhooks_GetWebhooks(YNIndicator? IncludeInactive_Indicator = null)
            => Context.Default.Webhooks_GetWebhooks(IncludeInactive_Indicator).ToList();
        public static Tables.Webhooks_Extended Webhooks_GetWebhook(int? Webhook_Id) => Context.Default.Webhooks_GetWebhook(Webhook_Id);

        public sealed partial class Context
        {
            /// <summary>The active webhooks (every webhook when inactive ones are included), by name.</summary>
            public IEnumerable<Tables.Webhooks_Extended> Webhooks_GetWebhooks(YNIndicator? IncludeInactive_Indicator = null)
                => this.EnumerateTable<Tables.Webhooks_Extended>("Webhooks_GetWebhooks", [new("@IncludeInactive_Indicator", DbType.AnsiStringFixedLength, -1, ParameterDirection.Input, IncludeInactive_Indicator)]);

            public Task<IList<Tables.Webhooks_Extended>> Webhooks_GetWebhooksAsync(YNIndicator? IncludeInactive_Indicator = null)
                => this.ExecuteTableAsync<Tables.Webhooks_Extended>("Webhooks_GetWebhooks", [new("@IncludeInactive_Indicator", DbType.AnsiStringFixedLength, -1, ParameterDirection.Input, IncludeInactive_Indicator)]);

            /// <summary>The webhook with the id; null when there is none.</summary>
            public Tables.Webhooks_Extended Webhooks_GetWebhook(int? Webhook_Id)
                => this.EnumerateTable<Tables.Webhooks_Extended>("Webhooks_GetWebhook", [new("@Webhook_Id", DbType.Int32, -1, ParameterDirection.Input, Webhook_Id)]).FirstOrDefault();

            public async Task<Tables.Webhooks_Extended> Webhooks_GetWebhookAsync(int? Webhook_Id)
                => (await this.ExecuteTableAsync<Tables.Webhooks_Extended>("Webhooks_GetWebhook", [new("@Webhook_Id", DbType.Int32, -1, ParameterDirection.Input, Webhook_Id)])).FirstOrDefault();
        }
    }
}
