namespace Privobex.BuildMaster.Data.Tables;

/// <summary>
/// A row of Deployables, with the columns its readers use.
/// </summary>
public sealed partial class Deployables
{
    public int Application_Id { get; set; }
    public int Deployable_Id { get; set; }
    public string Deployable_Name { get; set; }
}
