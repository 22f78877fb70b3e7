namespace Privobex.BuildMaster.Data.StoredProcedures;

/// <summary>
/// The older form of Promotions_GetApprovalsReceived, for a build (named by application, release and
/// build number) going to an environment: the approval requirements of the build's workflow for that
/// environment, and the approvals the build received against them.
/// </summary>
public sealed class Promotions_GetApprovalsReceivedOfPromotion(int? Application_Id, string Release_Number, string Build_Number, int? Environment_Id, int? Approval_Id)
{
    public Output Execute()
    {
        var build = DB.Builds_GetBuild(Application_Id, Release_Number, Build_Number);
        if (build?.Workflow_Id == null)
            return new Output([], []);

        var requirements = StoredProcs.Promotions_GetRequirements(Environment_Id, build.Workflow_Id).Execute();
        var requirementIds = new HashSet<int>(requirements.Select(r => r.Requirement_Id));
        var approvals = DB.Promotions_GetApprovalsReceived(build.Build_Id, null, Approval_Id)
            .Where(a => requirementIds.Contains(a.Original_Requirement_Id))
            .ToList();
        return new Output(requirements, approvals);
    }

    public sealed class Output(IList<Tables.BuildPromotionRequirements_Extended> requirements, IList<Tables.BuildApprovalsReceived_Extended> approvals)
    {
        public IList<Tables.BuildPromotionRequirements_Extended> BuildPromotionRequirements_Extended { get; } = requirements;
        public IList<Tables.BuildApprovalsReceived_Extended> BuildApprovalsReceived_Extended { get; } = approvals;
    }
}
