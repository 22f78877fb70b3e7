using System.Data;
using System.Threading.Tasks;
using Privobex.Data;

namespace Privobex.BuildMaster.Data
{
    /// <summary>
    /// The automatic build triggers: repository monitors (with the last commit each saw per branch)
    /// and webhooks.
    /// </summary>
    public static partial class DB
    {
        public static IList<Tables.RepositoryMonitors_Extended> RepositoryMonitors_GetRepositoryMonitors(YNIndicator? IncludeInactive_Indicator = null) => Context.Default.RepositoryMonitors_GetRepositoryMonitors(IncludeInactive_Indicator).ToList();
        public static Outputs.RepositoryMonitors_GetRepositoryMonitor RepositoryMonitors_GetRepositoryMonitor(int? RepositoryMonitor_Id) => Context.Default.RepositoryMonitors_GetRepositoryMonitor(RepositoryMonitor_Id);
        public static IList<Tables.RepositoryMonitorStates> RepositoryMonitors_GetRepositoryMonitorStates() => Context.Default.RepositoryMonitors_GetRepositoryMonitorStates().ToList();
        public static IList<Tables.Webhooks_Extended> Webhooks_GetWebhooks(YNIndicator? IncludeInactive_Indicator = null) => Context.Default.Webhooks_GetWebhooks(IncludeInactive_Indicator).ToList();
        public static Tables.Webhooks_Extended Webhooks_GetWebhook(int? Webhook_Id) => Context.Default.Webhooks_GetWebhook(Webhook_Id);

        public static partial class Outputs
        {
            /// <summary>The monitor (none for an unknown id), then the last commit it saw on each branch.</summary>
            public sealed class RepositoryMonitors_GetRepositoryMonitor
            {
                public required IList<Tables.RepositoryMonitors_Extended> RepositoryMonitors_Extended { get; init; }
                public required IList<Tables.RepositoryMonitorStates> RepositoryMonitorStates { get; init; }
            }
        }

        public sealed partial class Context
        {
            private static GenericDbParameter IdArg(string name, int? value) => new(name, DbType.Int32, -1, ParameterDirection.Input, value);

            /// <summary>The repository monitors (the active ones unless inactive ones are asked for too), by name.</summary>
            public IEnumerable<Tables.RepositoryMonitors_Extended> RepositoryMonitors_GetRepositoryMonitors(YNIndicator? IncludeInactive_Indicator = null)
                => this.EnumerateTable<Tables.RepositoryMonitors_Extended>("RepositoryMonitors_GetRepositoryMonitors", [new("@IncludeInactive_Indicator", DbType.AnsiStringFixedLength, -1, ParameterDirection.Input, IncludeInactive_Indicator)]);

            public Outputs.RepositoryMonitors_GetRepositoryMonitor RepositoryMonitors_GetRepositoryMonitor(int? RepositoryMonitor_Id)
            {
                using var result = this.Execute("RepositoryMonitors_GetRepositoryMonitor", [IdArg("@RepositoryMonitor_Id", RepositoryMonitor_Id)], DatabaseCommandReturnType.DataSets);
                return new Outputs.RepositoryMonitors_GetRepositoryMonitor
                {
                    RepositoryMonitors_Extended = ReadAndAdvance<Tables.RepositoryMonitors_Extended>(result),
                    RepositoryMonitorStates = ReadAndAdvance<Tables.RepositoryMonitorStates>(result)
                };
            }
            public async Task<Outputs.RepositoryMonitors_GetRepositoryMonitor> RepositoryMonitors_GetRepositoryMonitorAsync(int? RepositoryMonitor_Id)
            {
                using var result = await this.ExecuteAsync("RepositoryMonitors_GetRepositoryMonitor", [IdArg("@RepositoryMonitor_Id", RepositoryMonitor_Id)], DatabaseCommandReturnType.DataSets).ConfigureAwait(false);
                return new Outputs.RepositoryMonitors_GetRepositoryMonitor
                {
                    RepositoryMonitors_Extended = await ReadAndAdvanceAsync<Tables.RepositoryMonitors_Extended>(result).ConfigureAwait(false),
                    RepositoryMonitorStates = await ReadAndAdvanceAsync<Tables.RepositoryMonitorStates>(result).ConfigureAwait(false)
                };
            }

            /// <summary>Every monitor's last commit per branch.</summary>
            public IEnumerable<Tables.RepositoryMonitorStates> RepositoryMonitors_GetRepositoryMonitorStates()
                => this.EnumerateTable<Tables.RepositoryMonitorStates>("RepositoryMonitors_GetRepositoryMonitorStates", []);

            /// <summary>Creates the monitor when no id is given, else rewrites the one with the id; returns its id.</summary>
            public Task<int?> RepositoryMonitors_CreateOrUpdateRepositoryMonitorAsync(string RepositoryMonitor_Name, int? Application_Id, int? ApplicationGroup_Id, string RepositoryMonitor_Configuration,
                string CronExpression_Text, bool Active_Indicator, int? ExecuteOn_Server_Id, string Plan_Name, string BranchFilter_Text, int? RepositoryMonitor_Id) =>
                this.ExecuteScalarAsync<int?>("RepositoryMonitors_CreateOrUpdateRepositoryMonitor",
                [
                    new GenericDbParameter("@RepositoryMonitor_Name", DbType.AnsiString, -1, ParameterDirection.Input, RepositoryMonitor_Name),
                    IdArg("@Application_Id", Application_Id),
                    IdArg("@ApplicationGroup_Id", ApplicationGroup_Id),
                    new GenericDbParameter("@RepositoryMonitor_Configuration", DbType.AnsiString, -1, ParameterDirection.Input, RepositoryMonitor_Configuration),
                    new GenericDbParameter("@CronExpression_Text", DbType.AnsiString, -1, ParameterDirection.Input, CronExpression_Text),
                    new GenericDbParameter("@Active_Indicator", DbType.AnsiStringFixedLength, -1, ParameterDirection.Input, Active_Indicator),
                    IdArg("@ExecuteOn_Server_Id", ExecuteOn_Server_Id),
                    new GenericDbParameter("@Plan_Name", DbType.AnsiString, -1, ParameterDirection.Input, Plan_Name),
                    new GenericDbParameter("@BranchFilter_Text", DbType.AnsiString, -1, ParameterDirection.Input, BranchFilter_Text),
                    new GenericDbParameter("@RepositoryMonitor_Id", DbType.Int32, -1, ParameterDirection.InputOutput, RepositoryMonitor_Id),
                ], 9);

            public Task RepositoryMonitors_DeleteRepositoryMonitorAsync(int? RepositoryMonitor_Id)
                => this.ExecuteNonQueryAsync("RepositoryMonitors_DeleteRepositoryMonitor", [IdArg("@RepositoryMonitor_Id", RepositoryMonitor_Id)]);

            /// <summary>The webhooks (the active ones unless inactive ones are asked for too), by name.</summary>
            public IEnumerable<Tables.Webhooks_Extended> Webhooks_GetWebhooks(YNIndicator? IncludeInactive_Indicator = null)
                => this.EnumerateTable<Tables.Webhooks_Extended>("Webhooks_GetWebhooks", [new("@IncludeInactive_Indicator", DbType.AnsiStringFixedLength, -1, ParameterDirection.Input, IncludeInactive_Indicator)]);

            /// <summary>The webhook, or null for an unknown id.</summary>
            public Tables.Webhooks_Extended Webhooks_GetWebhook(int? Webhook_Id)
                => this.ExecuteRow<Tables.Webhooks_Extended>("Webhooks_GetWebhook", [IdArg("@Webhook_Id", Webhook_Id)]);
            public Task<Tables.Webhooks_Extended> Webhooks_GetWebhookAsync(int? Webhook_Id)
                => this.ExecuteRowAsync<Tables.Webhooks_Extended>("Webhooks_GetWebhook", [IdArg("@Webhook_Id", Webhook_Id)]);

            public Task Webhooks_DeleteWebhookAsync(int? Webhook_Id)
                => this.ExecuteNonQueryAsync("Webhooks_DeleteWebhook", [IdArg("@Webhook_Id", Webhook_Id)]);
        }
    }
}
