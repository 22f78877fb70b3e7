namespace Privobex.BuildMaster.Data.StoredProcedures;

public sealed class Plans_GetDeploymentPlan(int? Plan_Id)
{
    public DB.Outputs.Plans_GetDeploymentPlan Execute() => DB.Plans_GetDeploymentPlan(Plan_Id);
}
