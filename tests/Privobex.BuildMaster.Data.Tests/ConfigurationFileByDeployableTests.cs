using System.Data;
using Xunit;

namespace Privobex.BuildMaster.Data.Tests;

/// <summary>
/// The older configuration file pages, which file a configuration file under a deployable, on the
/// database tests/run sets up.
/// </summary>
public sealed class ConfigurationFileByDeployableTests
{
    [Fact]
    public void FileCreatedUnderADeployableIsListedByItWithItsTemplateInstance()
    {
        var name = "cfg2-" + Guid.NewGuid().ToString("N").Substring(0, 10);
        var appId = DB.Applications_CreateApplication(name);
        var web = StoredProcs.Applications_CreateOrUpdateDeployable(null, appId, "Web", "O").Execute();
        var db = StoredProcs.Applications_CreateOrUpdateDeployable(null, appId, "Database", "O").Execute();

        var create = StoredProcs.ConfigurationFiles_CreateConfigurationFile(null, web, "Settings\\web.config");
        create.ExecuteNonQuery();
        StoredProcs.ConfigurationFiles_CreateConfigurationFileInstance(create.ConfigurationFile_Id, "Template", null, Domains.YN.Yes, null).ExecuteNonQuery();

        var row = StoredProcs.ConfigurationFiles_GetConfigurationFiles(appId, web, Domains.YN.Yes).ExecuteDataTable().Rows.Cast<DataRow>().Single();
        Assert.Equal(create.ConfigurationFile_Id, (int)row["ConfigurationFile_Id"]);
        Assert.Equal("Settings\\web.config", row["FilePath_Text"]);
        Assert.Equal("Y", row["Active_Indicator"]);
        Assert.Empty(StoredProcs.ConfigurationFiles_GetConfigurationFiles(appId, db, Domains.YN.Yes).ExecuteDataTable().Rows);
        Assert.Equal("Y", (string)DB.ConfigurationFiles_GetConfigurationFile(create.ConfigurationFile_Id).ConfigurationFileInstances_Extended.Single().Template_Indicator);
    }
}
