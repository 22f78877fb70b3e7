using Privobex.Data;
using Privobex.BuildMaster.Data.StoredProcedures;

namespace Privobex.BuildMaster.Data;

/// <summary>
/// The calls of the application workflow pages of the older form. The schema has no workflow
/// procedures, so these are run by name with the arguments the older callers give.
/// </summary>
public static partial class StoredProcs
{
    /// <summary>The form whose flags are "Y"/"N" strings; a null Workflow_Id creates the workflow, whose id is returned.</summary>
    public static ScalarProcedure<int?> Workflows_CreateOrUpdateWorkflow(int? Workflow_Id, int? Application_Id, string Workflow_Name, string Active_Indicator, string AutoIncrementRelease_Indicator,
        string AutoDeployRelease_Indicator, string AllowOutOfSequencePromotions_Indicator, string AutoCancelReleases_Indicator, string Color_Code = null, string Build_AutoPromote_Indicator = null, string AllowLocalChanges_Indicator = null)
        => new("Workflows_CreateOrUpdateWorkflow", "@Workflow_Id", Arg.Int("@Workflow_Id", Workflow_Id, System.Data.ParameterDirection.InputOutput), Arg.Int("@Application_Id", Application_Id),
            Arg.Text("@Workflow_Name", Workflow_Name), Arg.YN("@Active_Indicator", Active_Indicator), Arg.YN("@AutoIncrementRelease_Indicator", AutoIncrementRelease_Indicator),
            Arg.YN("@AutoDeployRelease_Indicator", AutoDeployRelease_Indicator), Arg.YN("@AllowOutOfSequencePromotions_Indicator", AllowOutOfSequencePromotions_Indicator),
            Arg.YN("@AutoCancelReleases_Indicator", AutoCancelReleases_Indicator), Arg.Text("@Color_Code", Color_Code), Arg.YN("@Build_AutoPromote_Indicator", Build_AutoPromote_Indicator),
            Arg.YN("@AllowLocalChanges_Indicator", AllowLocalChanges_Indicator));

    /// <summary>The same call with the active and local-changes flags as indicators.</summary>
    public static ScalarProcedure<int?> Workflows_CreateOrUpdateWorkflow(int? Workflow_Id, int? Application_Id, string Workflow_Name, YNIndicator Active_Indicator, string AutoIncrementRelease_Indicator,
        string AutoDeployRelease_Indicator, string AllowOutOfSequencePromotions_Indicator, string AutoCancelReleases_Indicator, string Color_Code, string Build_AutoPromote_Indicator, YNIndicator? AllowLocalChanges_Indicator)
        => Workflows_CreateOrUpdateWorkflow(Workflow_Id, Application_Id, Workflow_Name, (string)Active_Indicator, AutoIncrementRelease_Indicator, AutoDeployRelease_Indicator, AllowOutOfSequencePromotions_Indicator,
            AutoCancelReleases_Indicator, Color_Code, Build_AutoPromote_Indicator, AllowLocalChanges_Indicator == null ? null : (string)AllowLocalChanges_Indicator.Value);

    /// <summary>Clones the workflows the XML names; the new workflow's id comes back in Workflow_Id.</summary>
    public static ScalarProcedure<string> Workflows_CloneWorkflow(string WorkflowCloneData_Xml, int? Workflow_Id)
        => new("Workflows_CloneWorkflow", "@Workflow_Id", Arg.Text("@WorkflowCloneData_Xml", WorkflowCloneData_Xml), Arg.Int("@Workflow_Id", Workflow_Id, System.Data.ParameterDirection.InputOutput));
}
