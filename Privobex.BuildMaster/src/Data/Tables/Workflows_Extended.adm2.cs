namespace Privobex.BuildMaster.Data.Tables;

public sealed partial class Workflows_Extended
{
    /// <summary>"Y" when a release uses the workflow (the global workflows page).</summary>
    public string InUse_Indicator { get; set; }
    /// <summary>The name of the one application the workflow belongs to (the workflow conversion page).</summary>
    public string Single_Application_Name { get; set; }
}
