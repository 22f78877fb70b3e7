namespace Privobex.BuildMaster.Data.Tables;

/// <summary>
/// A row of DatabaseChangeScriptProviders_Extended, with the columns its readers use.
/// </summary>
public sealed partial class DatabaseChangeScriptProviders_Extended
{
    public int? Environment_Id { get; set; }
}
