namespace Privobex.BuildMaster.Data.Tables;

/// <summary>
/// A row of BuildNotes_Extended, with the columns its readers use.
/// </summary>
public sealed partial class BuildNotes_Extended
{
}
