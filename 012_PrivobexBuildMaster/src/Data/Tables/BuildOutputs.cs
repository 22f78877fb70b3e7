namespace Privobex.BuildMaster.Data.Tables;

/// <summary>
/// A row of BuildOutputs, with the columns its readers use.
/// </summary>
public sealed partial class BuildOutputs
{
}
