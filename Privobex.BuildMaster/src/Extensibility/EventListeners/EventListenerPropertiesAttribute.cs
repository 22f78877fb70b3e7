namespace Privobex.BuildMaster.Extensibility.EventListeners;

/// <summary>How a listener type may be used: whether only users who can manage everything may add it.</summary>
[AttributeUsage(AttributeTargets.Class, Inherited = true)]
public sealed class EventListenerPropertiesAttribute : Attribute
{
    public bool RequiresManageAllPrivileges { get; set; } = true;
}
