using System.Data;
using Privobex.Data;
using Xunit;

namespace Privobex.BuildMaster.Data.Tests;

/// <summary>
/// A change control saved through the program's own call, and the older release page's view of it: each of a release's change controls with, per environment,
/// whether it was performed there, on the database tests/run sets up.
/// </summary>
public sealed class ReleaseChangeControlSummaryTests
{
    private static string NewName() => "rel-" + Guid.NewGuid().ToString("N").Substring(0, 10);

    [Fact]
    public void ReleaseSummaryShowsEachEnvironmentWithItsNewestPerformance()
    {
        var appId = DB.Applications_CreateApplication(NewName());
        var done = DB.Environments_CreateOrUpdateEnvironment(Environment_Name: NewName()).Value;
        var open = DB.Environments_CreateOrUpdateEnvironment(Environment_Name: NewName()).Value;
        var id = DB.ChangeControls_CreateOrUpdateChangeControl(null, NewName(), appId, "1.0", null, null, "Admin", "U", null, null, done + "," + open).Value;

        DB.ChangeControls_PerformChangeControl(id, done, "first");
        DB.ChangeControls_PerformChangeControl(id, done, "second");

        var controls = StoredProcs.ChangeControls_GetChangeControls(appId, "1.0", Domains.YN.No).ExecuteDataSet("ChangeControls").Tables["ChangeControls"];
        Assert.Equal([id], controls.Rows.Cast<DataRow>().Select(r => (int?)r["ChangeControl_Id"]));

        var summary = StoredProcs.ChangeControlPerformances_GetReleaseSummary(id).ExecuteDataTable().Rows.Cast<DataRow>().ToDictionary(r => (int)r["Environment_Id"]);
        Assert.True(summary[done]["ChangeControlPerformed_Indicator"].Equals(Domains.YN.Yes));
        Assert.Equal("second", summary[done]["Notes_Text"]);
        Assert.True(summary[open]["ChangeControlPerformed_Indicator"].Equals(Domains.YN.No));
    }
}
