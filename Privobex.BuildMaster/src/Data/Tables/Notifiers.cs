namespace Privobex.BuildMaster.Data.Tables;

/// <summary>
/// A row of Notifiers, with the columns its readers use.
/// </summary>
public sealed partial class Notifiers
{
    public string Active_Indicator { get; set; }
    public string Notifier_Configuration { get; set; }
    public string Notifier_Description { get; set; }
    public int Notifier_Id { get; set; }
    public string Notifier_Name { get; set; }
    public string Owner_User_Name { get; set; }
}
