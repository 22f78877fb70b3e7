namespace Privobex.BuildMaster.Data.Tables;

/// <summary>
/// A row of TextTemplates, with the columns its readers use.
/// </summary>
public sealed partial class TextTemplates
{
    public string Template_Name { get; set; }
}
