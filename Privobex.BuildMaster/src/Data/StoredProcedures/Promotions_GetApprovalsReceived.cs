namespace Privobex.BuildMaster.Data.StoredProcedures;

/// <summary>
/// Runs Promotions_GetApprovalsReceived through <see cref="DB.Promotions_GetApprovalsReceived"/>.
/// </summary>
public sealed class Promotions_GetApprovalsReceived(int? Build_Id, string PipelineStage_Name, int? Approval_Id)
{
    public IList<Tables.BuildApprovalsReceived_Extended> Execute() => DB.Promotions_GetApprovalsReceived(Build_Id, PipelineStage_Name, Approval_Id);
}
