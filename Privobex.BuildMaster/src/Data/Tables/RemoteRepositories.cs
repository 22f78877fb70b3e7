namespace Privobex.BuildMaster.Data.Tables;

/// <summary>
/// A row of RemoteRepositories, with the columns its readers use.
/// </summary>
public sealed partial class RemoteRepositories
{
}
