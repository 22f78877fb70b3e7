// Replacement for the maker's SDK library: only the members this product calls.
namespace Privobex.Extensibility.RaftRepositories;

/// <summary>The kinds of item a raft holds; the numbers are stored by the product.</summary>
public enum RaftItemType
{
    Unknown = 0,
    Plan = 1,
    Module = 2,
    Script = 3,
    Asset = 4,
    File = 4,
    TextTemplate = 5,
    Template = 5,
    Pipeline = 6,
    ReleaseTemplate = 7,
    // the older names of a plan: the script pages, plan lists and pipelines take them for Plan
    DeploymentPlan = Plan,
    PlanOfDeployment = Plan,
    BuildMasterDeploymentPlan = Plan,
    DeploymentPlanTemplate = 9,
    StandaloneJob = 10,
    StandaloneExecutable = 11,
    PowerShellScript = 12,
    OtterScriptModule = 13,
    OtterScript = 14,
    OtterScriptPlan = Plan,
    Role = 15,
    Project = 16,
    Procedure = 17,
    Operation = 18,
    List = 19,
    Event = 20,
    BuildFile = 21
}
