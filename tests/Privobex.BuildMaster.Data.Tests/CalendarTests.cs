using Privobex.BuildMaster.Calendars;
using Privobex.BuildMaster.Calendars.Filters;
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
}
