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

    /// <summary>
    /// Whether the provider must run on its agent behind a transparent proxy rather than in this
    /// process.
    /// </summary>
    public bool RequiresTransparentProxy { get; set; }
}
