namespace Privobex.BuildMaster.Extensibility.Notifiers;

/// <summary>
/// Names a notifier and describes it.
/// </summary>
[AttributeUsage(AttributeTargets.Class, AllowMultiple = false)]
public sealed class NotifierPropertiesAttribute : ExtensionPropertiesAttribute
{
    public NotifierPropertiesAttribute(string name, string description)
        : base(name, description)
    {
    }
}
