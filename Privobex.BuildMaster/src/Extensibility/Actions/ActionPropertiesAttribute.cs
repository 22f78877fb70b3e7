namespace Privobex.BuildMaster.Extensibility.Actions;

/// <summary>
/// Names an action and describes it.
/// </summary>
[AttributeUsage(AttributeTargets.Class, AllowMultiple = false)]
public sealed partial class ActionPropertiesAttribute : ExtensionPropertiesAttribute
{
    public ActionPropertiesAttribute(string name, string description)
        : base(name, description)
    {
    }

    /// <summary>Whether a new action of this type runs on the local server, so no server is asked for.</summary>
    public bool DefaultToLocalServer { get; set; }
}
