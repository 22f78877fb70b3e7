namespace Privobex.BuildMaster.Data.Tables;

/// <summary>
/// A row of TemporaryFiles, with the columns its readers use.
/// </summary>
public sealed partial class TemporaryFiles
{
}
