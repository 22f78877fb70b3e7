namespace Privobex.BuildMaster.Extensibility.Providers;

/// <summary>
/// Names a provider and describes it.
/// </summary>
[AttributeUsage(AttributeTargets.Class, AllowMultiple = false)]
public sealed class ProviderPropertiesAttribute : ExtensionPropertiesAttribute
{
    public ProviderPropertiesAttribute(string name, string description)
        : base(name, description)
    {
    }
}
