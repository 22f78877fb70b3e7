using Privobex.BuildMaster.Calendars;
using Privobex.BuildMaster.Calendars.Filters;
using Privobex.BuildMaster.Data.TableTypes;
using Privobex.Data;
using Privobex.Serialization;
using Xunit;

namespace Privobex.BuildMaster.Data.Tests;

/// <summary>Calendars as the calendar pages store them and read them back.</summary>
public sealed class CalendarTests
{
    [Fact]
    public void StoredCalendarIsReadBackWithItsViews()
    {
        var name = "cal-" + Guid.NewGuid().ToString("N").Substring(0, 10);
        var id = DB.Calendars_CreateOrUpdateCalendar(name, Domains.CalendarTypes.Global, null, null);
        var view = new View { Name = "Prod", BackgroundColor = "#ff0000", ItemType = ViewItemType.DeploymentWindows, Scope = new Scope { PipelineName = "Main" } };
        var viewId = DB.CalendarViews_CreateOrUpdateCalendarView(id, Persistence.SerializeToPersistedObjectXml(view), null);

        var calendar = Calendar.Create(id);
        Assert.Equal(name, calendar.Data.Calendar_Name);
        Assert.Equal(CalendarType.Global, calendar.Type);
        Assert.NotNull(calendar.Data.ModifiedOn_Date);
        var loaded = Assert.Single(calendar.Views);
        Assert.Equal(viewId, loaded.Id);
        Assert.Equal("Prod", loaded.Name);
        Assert.Equal("Main", loaded.Scope.PipelineName);
        Assert.Equal(ViewItemType.DeploymentWindows, loaded.ItemType);
        Assert.Contains(Calendar.EnumerateUserCalendars(null), c => c.Data.Calendar_Id == id);

        DB.Calendars_DeleteCalendarView(viewId);
        Assert.Empty(Calendar.Create(id).Views);
        DB.Calendars_DeleteCalendar(id);
        Assert.Null(Calendar.Create(id));
    }

    /// <summary>A view with past deployments, scheduled deployments and release target dates ticked shows each of them.</summary>
    [Fact]
    public void ViewShowsDeploymentsScheduledPromotionsAndReleaseTargetDates()
    {
        var appId = DB.Applications_CreateApplication("cal-" + Guid.NewGuid().ToString("N").Substring(0, 10)).Value;
        DB.Releases_CreateOrUpdateRelease(appId, "1.2.0", "Standard", null);
        var releaseId = DB.Releases_GetReleaseSlim(appId, "1.2.0").Release_Id;
        DB.Releases_CreateOrUpdateReleaseTargetDate(releaseId, "Target", DateTime.UtcNow.AddDays(2), null);
        var deployed = DB.Builds_CreateBuild<IDeploymentVariableEntry>(appId, releaseId, null, null, null, null, null).Value;
        var executionId = DB.Builds_InitiateBuildExecution(DB.Builds_PromoteBuild(deployed, null, YNIndicator.No, "Integration"), "Deploy", null, null, 0, null);
        DB.Executions_CompleteExecution(executionId, "S");
        var scheduled = DB.Builds_CreateBuild<IDeploymentVariableEntry>(appId, releaseId, null, null, null, null, null).Value;
        DB.Promotions_SchedulePromotion(scheduled, "Integration", DateTime.UtcNow.AddDays(1));
        var view = new View { ItemType = ViewItemType.Deployments | ViewItemType.ScheduledDeployments | ViewItemType.ReleaseTargetDates, Scope = new Scope { ApplicationId = appId } };

        var entries = view.GetViewItems().SelectMany(i => i.GetEntries(view, new DateRange(DateTimeOffset.UtcNow.AddDays(-1), DateTimeOffset.UtcNow.AddDays(3)))).ToList();

        Assert.Contains(entries, e => e.Summary.EndsWith("1.2.0 #1 to Integration") && e.DateRange.OccursOnDate(DateTimeOffset.UtcNow));
        Assert.Contains(entries, e => e.Summary.EndsWith("1.2.0 #2 to Integration") && e.DateRange.OccursOnDate(DateTimeOffset.UtcNow.AddDays(1)));
        Assert.Contains(entries, e => e.Summary.EndsWith("1.2.0 Target") && e.DateRange.OccursOnDate(DateTimeOffset.UtcNow.AddDays(2)));
    }
}
