namespace Privobex.BuildMaster.Data.Tables;

/// <summary>
/// A row of ServerContainers_Extended, with the columns its readers use.
/// </summary>
public sealed partial class ServerContainers_Extended
{
}
