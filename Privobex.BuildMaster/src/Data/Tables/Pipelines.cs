namespace Privobex.BuildMaster.Data.Tables;

/// <summary>
/// A row of Pipelines, with the columns its readers use.
/// </summary>
public sealed partial class Pipelines
{
    public int? Application_Id { get; set; }
    public string ModifiedBy_User_Name { get; set; }
    public DateTime? ModifiedOn_Date { get; set; }
    public string Pipeline_Configuration { get; set; }
    public int Pipeline_Id { get; set; }
    public string Pipeline_Name { get; set; }
}
