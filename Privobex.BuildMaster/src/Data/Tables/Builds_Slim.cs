namespace Privobex.BuildMaster.Data.Tables;

/// <summary>
/// A row of Builds_Slim, with the columns its readers use.
/// </summary>
public sealed partial class Builds_Slim
{
    public int? Application_Id { get; set; }
    public int Build_Id { get; set; }
    public DateTime? CreatedOn_Date { get; set; }
    public string Pipeline_Name { get; set; }
    public int? Release_Id { get; set; }
}
