using System.Data;

namespace Privobex.BuildMaster.Data.StoredProcedures;

/// <summary>
/// Runs Providers_CreateOrUpdateProvider by name: creates the provider when no id is given, else
/// updates it.
/// </summary>
public sealed class Providers_CreateOrUpdateProvider(int? Provider_Id, string ProviderType_Code, int? ExecuteOn_Server_Id, string Provider_Name, string Provider_Description, string Provider_Configuration, string Internal_Indicator)
    : ScalarProcedure<int?>("Providers_CreateOrUpdateProvider", "@Provider_Id", Arg.Int("@Provider_Id", Provider_Id, ParameterDirection.InputOutput), Arg.Code("@ProviderType_Code", ProviderType_Code),
        Arg.Int("@ExecuteOn_Server_Id", ExecuteOn_Server_Id), Arg.Text("@Provider_Name", Provider_Name), Arg.Text("@Provider_Description", Provider_Description),
        Arg.Text("@Provider_Configuration", Provider_Configuration), Arg.YN("@Internal_Indicator", Internal_Indicator))
{
    /// <summary>
    /// The provider's id, once executed (the given one, or the new one).
    /// </summary>
    public int? Provider_Id => this.Output<int?>("@Provider_Id");
}
