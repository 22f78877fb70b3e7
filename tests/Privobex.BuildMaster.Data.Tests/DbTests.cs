using Xunit;

namespace Privobex.BuildMaster.Data.Tests;

/// <summary>
/// The program's own path to the database: DB.* on the context that SharedConfig's setting
/// (BUILDMASTER_POSTGRES_CONNECTION_STRING, set by tests/run to the schema's database) selects.
/// </summary>
public sealed class DbTests
{
    [Fact]
    public void ApplicationCreatedThroughDbIsReadBack()
    {
        var name = "db-" + Guid.NewGuid().ToString("N").Substring(0, 12);
        var id = DB.Applications_CreateApplication(name, Application_Description: "made through DB");

        var app = DB.Applications_GetApplication(Application_Name: name);
        Assert.True(SharedConfig.PostgresEnabled);
        Assert.Equal(id, app.Application_Id);
        Assert.Equal("made through DB", app.Application_Description);
    }
}
