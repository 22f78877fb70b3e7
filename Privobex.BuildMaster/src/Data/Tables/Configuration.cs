namespace Privobex.BuildMaster.Data.Tables;

/// <summary>
/// A row of Configuration, with the columns its readers use.
/// </summary>
public sealed partial class Configuration
{
    public string Description_Text { get; set; }
    public string Key_Name { get; set; }
    public string Scope_Name { get; set; }
    public string Value_Text { get; set; }
}
