using Privobex.Data;
using Privobex.BuildMaster.Data.StoredProcedures;

namespace Privobex.BuildMaster.Data;

/// <summary>
/// The older calls of the global workflow pages with their flags as indicators.
/// </summary>
public static partial class StoredProcs
{
    public static StoredProcedure<Tables.Workflows_Extended> Workflows_GetWorkflows(int? Application_Id, YNIndicator IncludeGlobal_Indicator, YNIndicator IncludeInactive_Indicator)
        => Workflows_GetWorkflows(Application_Id, (string)IncludeGlobal_Indicator, (string)IncludeInactive_Indicator);

    public static ScalarProcedure<int?> Workflows_CreateOrUpdateWorkflow(int? Workflow_Id, int? Application_Id, string Workflow_Name, YNIndicator Active_Indicator, YNIndicator AutoIncrementRelease_Indicator,
        YNIndicator AutoDeployRelease_Indicator, YNIndicator AllowOutOfSequencePromotions_Indicator, YNIndicator AutoCancelReleases_Indicator, string Color_Code, string Build_AutoPromote_Indicator, string AllowLocalChanges_Indicator)
        => Workflows_CreateOrUpdateWorkflow(Workflow_Id, Application_Id, Workflow_Name, (string)Active_Indicator, (string)AutoIncrementRelease_Indicator, (string)AutoDeployRelease_Indicator,
            (string)AllowOutOfSequencePromotions_Indicator, (string)AutoCancelReleases_Indicator, Color_Code, Build_AutoPromote_Indicator, AllowLocalChanges_Indicator);
}
