using Privobex.BuildMaster.Data.StoredProcedures;

namespace Privobex.BuildMaster.Data;

/// <summary>
/// The older calls of the older build, release and configuration file pages.
/// </summary>
public static partial class StoredProcs
{
    public static Releases_GetReleaseNote Releases_GetReleaseNote(int? Application_Id, string Release_Number, int? ReleaseNote_Sequence) => new(Application_Id, Release_Number, ReleaseNote_Sequence);
    /// <summary>The older form, which lists the versions of every file of the application when the file is null.</summary>
    public static ConfigurationFiles_GetConfigurationFileVersionsOfApplication ConfigurationFiles_GetConfigurationFileVersions(int? ConfigurationFile_Id, int? Application_Id, string Instance_Name, string Release_Number, int? Environment_Id, int? Version_Count)
        => new(ConfigurationFile_Id, Application_Id, Instance_Name, Release_Number, Environment_Id, Version_Count);
}
