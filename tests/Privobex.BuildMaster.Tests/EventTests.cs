using System;
using System.Collections.Generic;
using System.Linq;
using Privobex.BuildMaster.Events;
using Xunit;

namespace Privobex.BuildMaster.Tests;

/// <summary>An event listener gets its event from the code and details the database stores.</summary>
public class EventTests
{
    [Fact]
    public void StoredEventBecomesItsTypedEvent()
    {
        var details = new Dictionary<string, object>(StringComparer.OrdinalIgnoreCase) { ["Build_Number"] = "7", ["Release_Number"] = "1.2" };

        var e = BuildMasterEventFactory.CreateEventWithDetails("BLDNEW", 12, details, 99);

        var created = Assert.IsType<BuildCreatedEvent>(e);
        Assert.Equal("7", created.BuildNumber);
        Assert.Equal("1.2", created.ReleaseNumber);
        Assert.Equal(12, created.ApplicationId);
        Assert.Equal(99, created.EventOccurrenceId);
    }

    [Fact]
    public void UnknownEventCodeIsRefused()
    {
        Assert.Throws<KeyNotFoundException>(() => BuildMasterEventFactory.CreateEventWithDetails("NOSUCH", null, new Dictionary<string, object>()));
    }

    [Fact]
    public void WorkflowOnlyEventsAreTheExecutionAndPromotionCompletions()
    {
        var codes = BuildMasterEvent.GetWorkflowOnlyBuildMasterEvents().Select(e => e.EventCode).OrderBy(c => c).ToArray();

        Assert.Equal(new[] { BuildPromotionCompletedEvent.EventCode, ExecutionCanceledEvent.EventCode, ExecutionCompleteEvent.EventCode }.OrderBy(c => c), codes);
    }
}
