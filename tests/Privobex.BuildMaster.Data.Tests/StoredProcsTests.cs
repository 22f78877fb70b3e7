using System.Data;
using Privobex.BuildMaster.Data.StoredProcedures;
using Privobex.Data;
using Xunit;

namespace Privobex.BuildMaster.Data.Tests;

/// <summary>
/// The older StoredProcs API the web pages call: each command runs the procedure DB runs, or runs it
/// by name through DB.Context, on the database tests/run sets up.
/// </summary>
public sealed class StoredProcsTests
{
    [Fact]
    public void ApplicationReadThroughStoredProcsIsTheRowDbReads()
    {
        var name = "sp-" + Guid.NewGuid().ToString("N").Substring(0, 10);
        var id = DB.Applications_CreateApplication(name);

        var row = StoredProcs.Applications_GetApplication(id).Execute().Single();
        var dbRow = DB.Applications_GetApplication(id);

        Assert.Equal(name, row.Application_Name);
        Assert.Equal(dbRow.Application_Id, row.Application_Id);
        Assert.Equal(dbRow.Application_Name, row.Application_Name);
    }

    [Fact]
    public void ServerReadAsDataTableAndDataSetHoldsItsColumns()
    {
        var name = "sp-" + Guid.NewGuid().ToString("N").Substring(0, 10);
        var id = DB.Servers_CreateOrUpdateServer(name, Active_Indicator: true);

        var listed = StoredProcs.Environments_GetServers("Y").ExecuteDataTable().Rows.Cast<DataRow>().Single(r => (string)r["Server_Name"] == name);
        var set = StoredProcs.Environments_GetServer(id).ExecuteDataSet("Servers", "Environments");
        var byName = new StoredProcedure("Servers_GetServer", new GenericDbParameter("@Server_Id", DbType.Int32, -1, ParameterDirection.Input, id)).ExecuteDataSet("Servers", "Environments");

        Assert.Equal(id, (int)listed["Server_Id"]);
        Assert.Equal("Y", listed["Active_Indicator"]);
        Assert.Equal(name, set.Tables["Servers"].Rows[0]["Server_Name"]);
        Assert.Equal(name, byName.Tables["Servers"].Rows[0]["Server_Name"]);
        Assert.Equal("Y", byName.Tables["Servers"].Rows[0]["Active_Indicator"]);
        Assert.Equal(1, byName.Tables.IndexOf("Environments"));
    }

    [Fact]
    public void UserSettingWrittenIsReadBackThroughTheOutputArgument()
    {
        var user = "sp-" + Guid.NewGuid().ToString("N").Substring(0, 10);
        StoredProcs.UserConfiguration_SetValue(user, "LastVisitedUrl", "/applications").ExecuteNonQuery();

        var proc = StoredProcs.UserConfiguration_GetValue(user, "LastVisitedUrl", null);
        proc.ExecuteNonQuery();

        Assert.Equal("/applications", proc.Value_Text);
    }

    [Fact]
    public void UnknownIdGivesNoRow()
    {
        var unset = StoredProcs.UserConfiguration_GetValue("sp-nobody", "LastVisitedUrl", null);
        unset.ExecuteNonQuery();
        Assert.Null(unset.Value_Text);
        Assert.Empty(StoredProcs.Applications_GetApplication(-1).Execute());
        Assert.Null(StoredProcs.Environments_GetServer(-1).ExecuteDataRow());
        Assert.Null(new StoredProcedure("Servers_GetServer", new GenericDbParameter("@Server_Id", DbType.Int32, -1, ParameterDirection.Input, -1)).ExecuteDataRow());
    }
}
