namespace Privobex.BuildMaster.Data.Tables;

/// <summary>
/// A row of ReleaseConfigurationFiles, with the columns its readers use.
/// </summary>
public sealed partial class ReleaseConfigurationFiles
{
    public int ConfigurationFile_Id { get; set; }
    public int? Version_Number { get; set; }
}
