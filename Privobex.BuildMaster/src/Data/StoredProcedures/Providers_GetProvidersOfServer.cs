namespace Privobex.BuildMaster.Data.StoredProcedures;

/// <summary>
/// Runs Providers_GetProviders through <see cref="DB.Providers_GetProviders(string, int?, string)"/>:
/// the providers of a type, of a server and internal or not.
/// </summary>
public sealed class Providers_GetProvidersOfServer(string ProviderType_Code, int? ExecuteOn_Server_Id, string Internal_Indicator)
{
    public IList<Tables.Providers> Execute() => DB.Providers_GetProviders(ProviderType_Code, ExecuteOn_Server_Id, Internal_Indicator);
}
