using Privobex.Data;
using Xunit;

namespace Privobex.BuildMaster.Data.Tests;

/// <summary>
/// The older build trigger pages' schedules (triggered by a URL or a commit), on the database
/// tests/run sets up.
/// </summary>
public sealed class BuildScheduleTests
{
    [Fact]
    public void UrlTriggeredScheduleIsSavedWithItsVariableReadBackAndDeleted()
    {
        var appId = DB.Applications_CreateApplication("sched-" + Guid.NewGuid().ToString("N").Substring(0, 10));
        var id = DB.BuildSchedules_CreateOrUpdateURLTriggered(null, "on push", appId, "127.0.0.1", "ci", "secret",
            Domains.BuildScheduleReleaseTypeFilter.Newest, null, null, null, true);
        DB.BuildSchedules_CreateOrUpdateURLTriggered(id, "on push", appId, "127.0.0.1,127.0.0.2", "ci", "secret",
            Domains.BuildScheduleReleaseTypeFilter.Newest, null, null, null, false);
        var declId = DB.Variables_CreateOrUpdateVariableDeclaration(null, "Target", Domains.VariableScope.Build, appId, null, null, false, null, string.Empty, false);
        DB.BuildSchedules_SetVariableDefinition(id, declId, "qa");

        var info = StoredProcs.BuildSchedules_GetBuildSchedule(id).Execute();
        var schedule = info.BuildSchedules_Extended.Single();
        Assert.Equal(Domains.BuildScheduleTypes.UrlTriggered, schedule.Schedule_Type);
        Assert.Equal("127.0.0.1,127.0.0.2", schedule.Url_AllowedIP_CSV);
        Assert.Equal("ci", schedule.Url_Username_Text);
        Assert.Equal(YNIndicator.No, schedule.Active_Indicator);
        Assert.Equal("qa", info.BuildScheduleVariableDefinitions_Extended.Single(v => v.Variable_Name == "Target").Value_Text);
        Assert.Contains(new DB.Context(false).BuildSchedules_GetBuildSchedules(appId, Domains.BuildScheduleTypes.UrlTriggered), s => s.Schedule_Id == id);

        StoredProcs.BuildSchedules_DeleteBuildSchedule(id).Execute();
        Assert.Empty(StoredProcs.BuildSchedules_GetBuildSchedule(id).Execute().BuildSchedules_Extended);
    }
}
