namespace Privobex.BuildMaster.Extensibility.Configurers.Extension;

/// <summary>
/// Names, on an extension's assembly, the type that holds the extension's own settings.
/// </summary>
[AttributeUsage(AttributeTargets.Assembly, AllowMultiple = false)]
public sealed class ExtensionConfigurerAttribute : Attribute
{
    public ExtensionConfigurerAttribute(Type extensionConfigurerType)
    {
        this.ExtensionConfigurerType = extensionConfigurerType;
    }

    public Type ExtensionConfigurerType { get; }
}
