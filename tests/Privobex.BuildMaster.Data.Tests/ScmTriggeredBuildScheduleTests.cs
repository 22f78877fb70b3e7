using Privobex.Data;
using Xunit;

namespace Privobex.BuildMaster.Data.Tests;

/// <summary>
/// The older SCM-triggered build schedule page's save and read-back (StoredProcs), on the database
/// tests/run sets up.
/// </summary>
public sealed class ScmTriggeredBuildScheduleTests
{
    [Fact]
    public void ScmTriggeredScheduleSavedThroughTheOlderCallKeepsItsPathAndWorkflowFilter()
    {
        var appId = DB.Applications_CreateApplication("scm-" + Guid.NewGuid().ToString("N").Substring(0, 10));
        var providerId = StoredProcs.Providers_CreateOrUpdateProvider(null, Domains.ProviderTypes.SourceControl, null, "scm " + Guid.NewGuid().ToString("N"),
            null, "<GitProvider Assembly=\"Nowhere\" />", Domains.YN.No).Execute().Value;

        var id = StoredProcs.BuildSchedules_CreateOrUpdateSCMTriggered(null, "on commit", appId, "/trunk", providerId, 5, "N", 7, "Y").Execute();
        StoredProcs.BuildSchedules_CreateOrUpdateSCMTriggered(id, "on commit", appId, "/branches/x", providerId, 0, "O", null, "N").Execute();

        var row = StoredProcs.BuildSchedules_GetBuildSchedule(id).ExecuteDataRow();
        Assert.Equal(Domains.BuildScheduleTypes.ScmTriggered, row["Schedule_Type"]);
        Assert.Equal("/branches/x", row["SourceControl_Path_Name"]);
        Assert.Equal(providerId, Convert.ToInt32(row["SourceControl_Provider_Id"]));
        Assert.Equal(0, Convert.ToInt32(row["SourceControl_QuietPeriod_Minutes"]));
        Assert.Equal("N", row["Active_Indicator"]);
        Assert.Equal(DBNull.Value, row["Releasefilter_Workflow_Id"]);
    }
}
