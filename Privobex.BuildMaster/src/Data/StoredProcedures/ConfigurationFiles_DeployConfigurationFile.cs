namespace Privobex.BuildMaster.Data.StoredProcedures;

/// <summary>
/// Runs ConfigurationFiles_DeployConfigurationFile through <see cref="DB.ConfigurationFiles_DeployConfigurationFile"/>.
/// </summary>
public sealed class ConfigurationFiles_DeployConfigurationFile(int? Execution_Id, int? ConfigurationFile_Id, string Instance_Name, int? Version_Number, int? Server_Id, string DeployedTo_Path, string DeployedBy_User_Name, int? ConfigurationFileDeployment_Id)
{
    /// <summary>
    /// Runs the procedure and returns the value of its output parameter.
    /// </summary>
    public int? Execute() => DB.ConfigurationFiles_DeployConfigurationFile(Execution_Id, ConfigurationFile_Id, Instance_Name, Version_Number, Server_Id, DeployedTo_Path, DeployedBy_User_Name, ConfigurationFileDeployment_Id);
    public void ExecuteNonQuery() => DB.ConfigurationFiles_DeployConfigurationFile(Execution_Id, ConfigurationFile_Id, Instance_Name, Version_Number, Server_Id, DeployedTo_Path, DeployedBy_User_Name, ConfigurationFileDeployment_Id);
}
