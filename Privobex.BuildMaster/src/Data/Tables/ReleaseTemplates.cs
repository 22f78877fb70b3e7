namespace Privobex.BuildMaster.Data.Tables;

/// <summary>
/// A row of ReleaseTemplates, with the columns its readers use.
/// </summary>
public sealed partial class ReleaseTemplates
{
    public string ReleaseTemplate_Configuration { get; set; }
}
