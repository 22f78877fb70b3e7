/*
 * Tracks one manual approval requirement for a build, either for a single named user or for a
 * group that needs a number of approvals, together with the approvals already received. The group
 * constructor sets a required count and the user constructor leaves it null. IsMet compares the
 * received count with that count. CanApprove checks whether a given user may add an approval: for
 * a group, the group must be the everyone group, or the authenticated group with a signed-in
 * non-anonymous user, or the user must belong to it; otherwise the names must match.
 */
using Privobex.BuildMaster.Data.Tables;
using Privobex.BuildMaster.Pipelines;
using Privobex.Extensibility.UserDirectories;

namespace Privobex.BuildMaster.DataModels;

public sealed class ManualApprovalStatus
{
    private readonly List<BuildApprovalsReceived_Extended> approvalsReceived = [];

    public ManualApprovalStatus(UserApproval userRequirement, BuildApprovalsReceived_Extended received)
    {
        if (received != null)
            this.approvalsReceived.Add(received);

        this.ApprovedByName = userRequirement.Name;
        this.RequirementDescription = userRequirement.Description;
    }
    public ManualApprovalStatus(GroupApproval groupRequirement, IEnumerable<BuildApprovalsReceived_Extended> received)
    {
        if (received != null)
            this.approvalsReceived.AddRange(received);

        this.ApprovedByName = groupRequirement.Name;
        this.RequirementDescription = groupRequirement.Description;

        this.GroupMembersRequired = groupRequirement.Count;
    }

    public string RequirementDescription { get; }
    public string ApprovedByName { get; }
    public int? GroupMembersRequired { get; }
    public IReadOnlyList<BuildApprovalsReceived_Extended> ApprovalsReceived => this.approvalsReceived;
    /// <summary>
    /// The user form needs one approval. Example: a group requiring 3 with 2 received is not met,
    /// and a third approval meets it.
    /// </summary>
    public bool IsMet => this.approvalsReceived.Count >= this.GroupMembersRequired.GetValueOrDefault(1);

    public bool CanApprove(IUserDirectoryUser user)
    {
        // A non-null member count marks the group form of the requirement.
        if (this.GroupMembersRequired != null)
        {
            // anyone can approve       everyone can approve      there's a user and they are logged in
            return string.Equals(this.ApprovedByName, UserDirectory.EveryoneGroup.Name, StringComparison.OrdinalIgnoreCase)
                || string.Equals(this.ApprovedByName, UserDirectory.AuthenticatedGroup.Name, StringComparison.OrdinalIgnoreCase) && user != null && !string.Equals(user.Name, UserDirectory.AnonymousUser.Name, StringComparison.OrdinalIgnoreCase)
                ? true
                : user.IsMemberOfGroup(this.ApprovedByName);
        }
        else
        {
            // The user form compares names only, ignoring case.
            return string.Equals(user.Name, this.ApprovedByName, StringComparison.OrdinalIgnoreCase);
        }
    }
}
