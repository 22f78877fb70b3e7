namespace Privobex.BuildMaster.Data.Tables;

/// <summary>
/// A row of Issues_Types, with the columns its readers use.
/// </summary>
public sealed partial class Issues_Types
{
    public string Type_Text { get; set; }
}
