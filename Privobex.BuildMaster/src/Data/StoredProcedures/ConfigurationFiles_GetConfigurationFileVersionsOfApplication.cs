using System.Data;

namespace Privobex.BuildMaster.Data.StoredProcedures;

/// <summary>
/// The older form of ConfigurationFiles_GetConfigurationFileVersions, which can list every file of an
/// application; its rows as the older callers read them.
/// </summary>
public sealed class ConfigurationFiles_GetConfigurationFileVersionsOfApplication(int? ConfigurationFile_Id, int? Application_Id, string Instance_Name, string Release_Number, int? Environment_Id, int? Version_Count)
    : StoredProcedure<Tables.ConfigurationFileVersions_Extended>("ConfigurationFiles_GetConfigurationFileVersions", Arg.Int("@ConfigurationFile_Id", ConfigurationFile_Id), Arg.Int("@Application_Id", Application_Id),
        Arg.Text("@Instance_Name", Instance_Name), Arg.Text("@Release_Number", Release_Number), Arg.Int("@Environment_Id", Environment_Id), Arg.Int("@Version_Count", Version_Count))
{
    public new DataTable ExecuteDataTable() => ResultForms.Table(this.Execute());
}
