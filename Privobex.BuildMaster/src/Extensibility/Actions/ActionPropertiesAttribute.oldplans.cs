namespace Privobex.BuildMaster.Extensibility.Actions;

public sealed partial class ActionPropertiesAttribute
{
    /// <summary>The category under which the older action list groups the action.</summary>
    public string Category { get; set; }
}
