using Privobex.Data;
using Privobex.BuildMaster.Data.StoredProcedures;

namespace Privobex.BuildMaster.Data;

/// <summary>
/// The older calls of the configuration file pages, which file configuration files by deployable.
/// </summary>
public static partial class StoredProcs
{
    /// <summary>The older form: a configuration file of the deployable's application, filed under the deployable.</summary>
    public static ConfigurationFiles_CreateDeployableConfigurationFile ConfigurationFiles_CreateConfigurationFile(int? ConfigurationFile_Id, int? Deployable_Id, string FilePath_Text)
        => new(ConfigurationFile_Id, Deployable_Id, FilePath_Text);
    /// <summary>The older form: the application's configuration files filed under the deployable.</summary>
    public static StoredProcedure ConfigurationFiles_GetConfigurationFiles(int? Application_Id, int? Deployable_Id, string IncludeInactive_Indicator)
        => new("ConfigurationFiles_GetDeployableConfigurationFiles", Arg.Int("@Application_Id", Application_Id), Arg.Int("@Deployable_Id", Deployable_Id),
            Arg.YN("@IncludeInactive_Indicator", IncludeInactive_Indicator));
    /// <summary>The older form, with the template flag as "Y"/"N" and no transform or editor type.</summary>
    public static ConfigurationFiles_CreateConfigurationFileInstance ConfigurationFiles_CreateConfigurationFileInstance(int? ConfigurationFile_Id, string Instance_Name, int? Environment_Id, string Template_Indicator, string Template_Instance_Name)
        => new(ConfigurationFile_Id, Instance_Name, Environment_Id, Template_Indicator == null ? null : (YNIndicator)Template_Indicator, Template_Instance_Name, null, null);
}
