namespace Privobex.BuildMaster.Data.Tables;

/// <summary>
/// The columns the older deployment history page reads: the deployed file and instance, whether the
/// file is active, and the environment and release of the deploying execution.
/// </summary>
public sealed partial class ConfigurationFileDeployments_Extended
{
    public int ConfigurationFile_Id { get; set; }
    public string Instance_Name { get; set; }
    public bool ConfigurationFile_Active_Indicator { get; set; }
    public int? Environment_Id { get; set; }
    public string Release_Number { get; set; }
    /// <summary>Files have no deployable in this schema, so this is always null; the page names a file by its path alone.</summary>
    public string Deployable_Name { get; set; }
}
