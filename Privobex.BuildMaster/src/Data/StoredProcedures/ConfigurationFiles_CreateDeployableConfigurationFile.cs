using System.Data;

namespace Privobex.BuildMaster.Data.StoredProcedures;

/// <summary>
/// Runs ConfigurationFiles_CreateDeployableConfigurationFile by name: the older form, which files the
/// new configuration file under a deployable of its application.
/// </summary>
public sealed class ConfigurationFiles_CreateDeployableConfigurationFile(int? ConfigurationFile_Id, int? Deployable_Id, string FilePath_Text)
    : ScalarProcedure<int?>("ConfigurationFiles_CreateDeployableConfigurationFile", "@ConfigurationFile_Id", Arg.Int("@Deployable_Id", Deployable_Id),
        Arg.Text("@FilePath_Text", FilePath_Text), Arg.Int("@ConfigurationFile_Id", ConfigurationFile_Id, ParameterDirection.InputOutput))
{
    /// <summary>
    /// The new configuration file's id, once executed.
    /// </summary>
    public int? ConfigurationFile_Id => this.Output<int?>("@ConfigurationFile_Id");
}
