namespace Privobex.BuildMaster.Data.Tables;

/// <summary>
/// A row of SetupTemplates, with the columns its readers use.
/// </summary>
public sealed partial class SetupTemplates
{
    public string SetupTemplate_Configuration { get; set; }
}
