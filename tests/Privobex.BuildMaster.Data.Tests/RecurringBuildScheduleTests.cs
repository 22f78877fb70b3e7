using Privobex.Data;
using Xunit;

namespace Privobex.BuildMaster.Data.Tests;

/// <summary>
/// The older recurring build schedule page's save and read-back (StoredProcs), on the database
/// tests/run sets up.
/// </summary>
public sealed class RecurringBuildScheduleTests
{
    [Fact]
    public void RecurringScheduleSavedThroughTheOlderCallKeepsItsWorkflowFilter()
    {
        var appId = DB.Applications_CreateApplication("sbv-" + Guid.NewGuid().ToString("N").Substring(0, 10));
        var declId = DB.Variables_CreateOrUpdateVariableDeclaration(null, "Target", Domains.VariableScope.Build, appId, null, null, false, null, string.Empty, false);

        var id = StoredProcs.BuildSchedules_CreateOrUpdateRecurring(null, "nightly", appId, 120, null, null, "Weekly", 1, "NYNYNYN",
            null, null, null, null, null, "N", 7, "Y").Execute();
        StoredProcs.BuildSchedules_CreateOrUpdateRecurring(id, "nightly", appId, 60, 600, 90, "Daily", 2, null,
            null, null, null, null, null, "O", null, "N").Execute();

        var row = StoredProcs.BuildSchedules_GetBuildSchedule(id).ExecuteDataRow();
        Assert.Equal("Daily", row["Recurrence_Type"]);
        Assert.Equal(90, Convert.ToInt32(row["DailyInterval_Minutes"]));
        Assert.Equal("N", row["Active_Indicator"]);
        Assert.Equal(DBNull.Value, row["Releasefilter_Workflow_Id"]);

        StoredProcs.BuildSchedules_CreateOrUpdateRecurring(id, "nightly", appId, 60, null, null, "Daily", 2, null,
            null, null, null, null, null, "O", 7, "Y").Execute();
        Assert.Equal(7, StoredProcs.BuildSchedules_GetBuildSchedule(id).Execute().BuildSchedules_Extended.Single().Releasefilter_Workflow_Id);
        Assert.Equal([declId.Value], StoredProcs.Variables_GetVariableDeclarations(Domains.VariableScope.Build, appId, null).Execute().Select(d => d.VariableDeclaration_Id));
    }
}
