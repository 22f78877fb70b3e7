namespace Privobex.BuildMaster.Data.Tables;

/// <summary>
/// A row of RoleTasks_Extended, with the columns its readers use.
/// </summary>
public sealed partial class RoleTasks_Extended
{
    public string Role_Description { get; set; }
    public int Role_Id { get; set; }
    public string Role_Name { get; set; }
    public int Task_Id { get; set; }
    public string Task_Name { get; set; }
}
