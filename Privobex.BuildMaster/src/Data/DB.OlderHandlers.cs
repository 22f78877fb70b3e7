using System.Data;
using System.Threading.Tasks;
using Privobex.Data;

namespace Privobex.BuildMaster.Data
{
    /// <summary>
    /// The look-ups of the web application's older handlers: a webhook by name and a build's slim row by number.
    /// </summary>
    public static partial class DB
    {
        /// <summary>The build's slim row by application, release number and build number; null when there is no such build.</summary>
        public static Tables.Builds_Slim Builds_GetBuildSlim(int? Application_Id, string Release_Number, string Build_Number)
            => ToSlim(Builds_GetBuild(Application_Id, Release_Number, Build_Number));

        private static Tables.Builds_Slim ToSlim(Tables.Builds_Extended build) => build == null ? null : new Tables.Builds_Slim
        {
            Application_Id = build.Application_Id,
            Build_Id = build.Build_Id,
            CreatedOn_Date = build.CreatedOn_Date,
            Pipeline_Name = build.Pipeline_Name,
            Release_Id = build.Release_Id
        };

        public sealed partial class Context
        {
            /// <summary>The webhook with the id, or (with no id) the one of that name; null when there is none.</summary>
            public Task<Tables.Webhooks_Extended> Webhooks_GetWebhookAsync(int? Webhook_Id, string Webhook_Name)
                => this.ExecuteRowAsync<Tables.Webhooks_Extended>("Webhooks_GetWebhook",
                [
                    new GenericDbParameter("@Webhook_Id", DbType.Int32, -1, ParameterDirection.Input, Webhook_Id),
                    new GenericDbParameter("@Webhook_Name", DbType.AnsiString, -1, ParameterDirection.Input, Webhook_Name),
                ]);

            /// <summary>The build's slim row, read through <see cref="Builds_GetBuildAsync"/>; null when there is no such build.</summary>
            public async Task<Tables.Builds_Slim> Builds_GetBuildSlimAsync(int? Application_Id, string Release_Number, string Build_Number)
                => ToSlim(await this.Builds_GetBuildAsync(Application_Id, Release_Number, Build_Number).ConfigureAwait(false));
        }
    }
}
