using Privobex.BuildMaster.Data;

namespace Privobex.BuildMaster.Variables;

/// <summary>
/// Marks a variable function as an extension configuration variable: a setting the extension
/// reads, defined as a configuration variable of the same name as the function's script alias.
/// </summary>
[AttributeUsage(AttributeTargets.Class, AllowMultiple = false)]
public sealed class ExtensionConfigurationVariableAttribute : Attribute
{
    public ExtensionConfigurationVariableAttribute(ExpectedValueDataType type = ExpectedValueDataType.String) => this.Type = type;

    public ExpectedValueDataType Type { get; }
    /// <summary>The suggestion provider the editor offers values from, if any.</summary>
    public Type SuggestionProvider { get; set; }
    public bool Required { get; set; }
}
