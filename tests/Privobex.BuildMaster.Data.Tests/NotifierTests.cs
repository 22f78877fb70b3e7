using Xunit;

namespace Privobex.BuildMaster.Data.Tests;

/// <summary>
/// The older notifier and trigger pages' notifiers, saved and read back through the older wrappers, on the
/// database tests/run sets up.
/// </summary>
public sealed class NotifierTests
{
    [Fact]
    public void NotifierIsSavedUpdatedReadBackAndDeleted()
    {
        var owner = "apps-" + Guid.NewGuid().ToString("N").Substring(0, 10);
        StoredProcs.Notifiers_CreateOrUpdateNotifier(null, "Build mail", "Mails the team", "<Notifier />", owner, "Y", "BUILD,PROMOTE").Execute();

        var saved = StoredProcs.Notifiers_GetNotifiers(owner).Execute().Single();
        Assert.Equal("Build mail", saved.Notifier_Name);
        Assert.Equal("Y", saved.Active_Indicator);

        StoredProcs.Notifiers_CreateOrUpdateNotifier(saved.Notifier_Id, "Build mail 2", "Mails the team", "<Notifier a=\"1\" />", owner, "N", "BUILD").Execute();
        var updated = StoredProcs.Notifiers_GetNotifier(saved.Notifier_Id).Execute().Notifiers.Single();
        Assert.Equal(("Build mail 2", "N", "<Notifier a=\"1\" />", owner), (updated.Notifier_Name, updated.Active_Indicator, updated.Notifier_Configuration, updated.Owner_User_Name));

        // A trigger has no owner: it is among every notifier but not among the user's.
        StoredProcs.Notifiers_CreateOrUpdateNotifier(null, owner, "On every build", "<Trigger />", null, "Y", "BUILD").Execute();
        Assert.Contains(StoredProcs.Notifiers_GetNotifiers(null).Execute(), n => n.Notifier_Name == owner && n.Owner_User_Name == null);
        Assert.Single(StoredProcs.Notifiers_GetNotifiers(owner).Execute());

        StoredProcs.Notifiers_DeleteNotifier(saved.Notifier_Id).Execute();
        Assert.Empty(StoredProcs.Notifiers_GetNotifier(saved.Notifier_Id).Execute().Notifiers);
    }
}
