using Privobex.BuildMaster.Extensibility.Providers.IssueTracking;
using Privobex.BuildMaster.IssueTracking;
using Privobex.Diagnostics;
using Privobex.Serialization;
using Xunit;

namespace Privobex.BuildMaster.Data.Tests;

/// <summary>
/// The older issue tracker synchronizer bringing a release's issues in from an application's issue
/// tracking provider (a stand-in tracker stored as a provider), on the database tests/run sets up.
/// </summary>
public sealed class IssueTrackerSynchronizerTests
{
    [Fact]
    public void TrackerIssuesAreCreatedThenUpdatedAndThoseGoneFromTheTrackerDeleted()
    {
        var name = "its" + Guid.NewGuid().ToString("N").Substring(0, 10);
        var appId = DB.Applications_CreateApplication(name)!.Value;
        DB.Releases_CreateOrUpdateRelease(appId, "1.0.0", null, null);
        DB.Issues_CreateIssue(appId, "1.0.0", "Task", "kept locally", "", false);
        var tracker = new TrackerStandIn { Issues = ["A-1|Open|First", "A-2|Closed|Second"] };
        var providerId = StoredProcs.Providers_CreateOrUpdateProvider(null, Domains.ProviderTypes.IssueTracking, null, name, null, Persistence.SerializeToPersistedObjectXml(tracker), Domains.YN.No).Execute().Value;
        DB.Applications_SetIssueTracker(appId, providerId, null, null);
        var application = DB.Applications_GetApplication(appId, null);
        var errors = new List<string>();
        var synchronizer = new IssueTrackerIssueSynchronizer();
        synchronizer.MessageLogged += (s, e) => { if (e.Level == MessageLevel.Error) errors.Add(e.Message); };

        synchronizer.SyncIssuesInApplication(application);
        Assert.Equal(["First:False", "Second:True", "kept locally:False"], Titles(appId));

        tracker.Issues = ["A-1|Closed|First, renamed"];
        StoredProcs.Providers_CreateOrUpdateProvider(providerId, Domains.ProviderTypes.IssueTracking, null, name, null, Persistence.SerializeToPersistedObjectXml(tracker), Domains.YN.No).Execute();
        synchronizer.SyncIssuesInApplication(application);

        Assert.Empty(errors);
        Assert.Equal(["First, renamed:True", "kept locally:False"], Titles(appId));
        Assert.Equal("https://tracker.example/A-1", DB.Issues_GetIssues(appId, "1.0.0", null).Single(i => i.IssueTracker_IssueId_Text == "A-1").IssueTracker_IssueUrl_Text);
    }

    private static string[] Titles(int appId) =>
        DB.Issues_GetIssues(appId, "1.0.0", null).Select(i => i.Title_Text + ":" + (bool)i.Closed_Indicator).OrderBy(t => t, StringComparer.Ordinal).ToArray();

    /// <summary>An issue tracker whose issues are its configuration, one "id|status|title" each.</summary>
    public sealed class TrackerStandIn : IssueTrackingProviderBase
    {
        [Persistent]
        public string[] Issues { get; set; } = [];

        public override IEnumerable<IssueTrackerIssue> GetIssues(string releaseNumber) =>
            this.Issues.Select(i => i.Split('|')).Select(p => new IssueTrackerIssue(p[0], p[1], p[2], "in release " + releaseNumber));
        public override bool IsIssueClosed(IssueTrackerIssue issue) => issue.IssueStatus == "Closed";
        public override string GetIssueUrl(IssueTrackerIssue issue) => "https://tracker.example/" + issue.IssueId;
        public override void ValidateConnection()
        {
        }
    }
}
