namespace Privobex.BuildMaster.Extensibility.Recipes;

/// <summary>
/// Where a recipe is offered; a recipe may name several.
/// </summary>
[Flags]
public enum RecipeScopes
{
    None = 0,
    System = 1 << 0,
    Server = 1 << 1,
    ApplicationGroup = 1 << 2,
    Application = 1 << 3,
    Workflow = 1 << 4,
    WorkflowStep = 1 << 5,
    Environment = 1 << 6,
    ActionGroup = 1 << 7,
    Action = 1 << 8,
    AllReleases = 1 << 9,
    Build = 1 << 10,
    PromoteBuild = 1 << 11,
    /// <summary>The example applications (the web application asks for 4096 by number).</summary>
    Examples = 1 << 12,
    Wizards = 1 << 13,
    Execution = 1 << 14,
    ConfigurationFile = 1 << 15,
    ChangeControlsTab = 1 << 16,
    Source = 1 << 17,
    IssueTracking = 1 << 18
}
