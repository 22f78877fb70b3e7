namespace Privobex.BuildMaster.Data.Tables;

/// <summary>
/// A row of UserConfiguration, with the columns its readers use.
/// </summary>
public sealed partial class UserConfiguration
{
    public string Key_Name { get; set; }
    public string Value_Text { get; set; }
}
