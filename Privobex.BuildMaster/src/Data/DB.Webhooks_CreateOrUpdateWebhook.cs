using System.Data;
using System.Threading.Tasks;
using Privobex.Data;

namespace Privobex.BuildMaster.Data
{
	public static partial class DB
	{
		public sealed partial class Context
		{
			/// <summary>Creates the webhook (by name in the application) when no id is given, else rewrites the one with the id; returns its id.</summary>
			public Task<int?> Webhooks_CreateOrUpdateWebhookAsync(string Webhook_Name, int? Application_Id, string Webhook_Configuration, bool Active_Indicator, string Plan_Name, int? Webhook_Id, bool? CreateVariables_Indicator = null) =>
				this.ExecuteScalarAsync<int?>("Webhooks_CreateOrUpdateWebhook",
				[
					new GenericDbParameter("@Webhook_Name", DbType.AnsiString, -1, ParameterDirection.Input, Webhook_Name),
					new GenericDbParameter("@Application_Id", DbType.Int32, -1, ParameterDirection.Input, Application_Id),
					new GenericDbParameter("@Webhook_Configuration", DbType.AnsiString, -1, ParameterDirection.Input, Webhook_Configuration),
					new GenericDbParameter("@Active_Indicator", DbType.AnsiStringFixedLength, -1, ParameterDirection.Input, Active_Indicator),
					new GenericDbParameter("@Plan_Name", DbType.AnsiString, -1, ParameterDirection.Input, Plan_Name),
					new GenericDbParameter("@Webhook_Id", DbType.Int32, -1, ParameterDirection.InputOutput, Webhook_Id),
					new GenericDbParameter("@CreateVariables_Indicator", DbType.AnsiStringFixedLength, -1, ParameterDirection.Input, CreateVariables_Indicator),
				], 5);
		}
	}
}
