namespace Privobex.BuildMaster.Data.Tables;

/// <summary>
/// A row of DashboardGadgets_Extended (a gadget of a dashboard, with its dashboard's application and
/// scope), with the columns its readers use.
/// </summary>
public sealed partial class DashboardGadgets_Extended
{
    public int Gadget_Id { get; set; }
    public int Dashboard_Id { get; set; }
    public int Dashboard_Zone { get; set; }
    public int Display_Sequence { get; set; }
    public string DashboardGadget_Name { get; set; }
    public string DashboardGadget_Description { get; set; }
    public string DashboardGadget_Configuration { get; set; }
    public int? Application_Id { get; set; }
    public string DashboardScope_Code { get; set; }
}
