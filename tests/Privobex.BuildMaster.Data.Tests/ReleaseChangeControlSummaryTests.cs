using System.Data;
using Npgsql;
using Privobex.Data;
using Xunit;

namespace Privobex.BuildMaster.Data.Tests;

/// <summary>
/// The older release page's change controls: each of a release's change controls with, per environment,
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
        int id;
        using (var conn = new NpgsqlConnection(SchemaContext.ConnectionString))
        {
            conn.Open();
            using var cmd = new NpgsqlCommand("""
                WITH C AS (INSERT INTO "ChangeControls" ("Application_Id", "Release_Number", "ChangeControl_Name", "Principal_Name", "PrincipalType_Code")
                           VALUES ($1, '1.0', $2, 'Admin', 'U') RETURNING "ChangeControl_Id")
                INSERT INTO "ChangeControlEnvironments" SELECT C."ChangeControl_Id", E FROM C, unnest(ARRAY[$3, $4]) E RETURNING "ChangeControl_Id"
                """, conn);
            cmd.Parameters.Add(new NpgsqlParameter { Value = appId });
            cmd.Parameters.Add(new NpgsqlParameter { Value = NewName() });
            cmd.Parameters.Add(new NpgsqlParameter { Value = done });
            cmd.Parameters.Add(new NpgsqlParameter { Value = open });
            id = (int)cmd.ExecuteScalar();
        }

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
