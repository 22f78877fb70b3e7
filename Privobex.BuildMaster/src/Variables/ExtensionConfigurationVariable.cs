using System.ComponentModel;
using System.Reflection;
using Privobex.BuildMaster.Data;
using Privobex.BuildMaster.Extensibility;
using Privobex.Extensibility;
using Privobex.Extensibility.VariableFunctions;

namespace Privobex.BuildMaster.Variables;

/// <summary>
/// Represents an extension configuration variable defined on an <see cref="VariableFunction"/>.
/// </summary>
public sealed class ExtensionConfigurationVariable
{
    /// <summary>
    /// Built once on first use from every loaded extension; PublicationOnly lets concurrent first
    /// callers each build a copy but only one is kept. Names differ only by case collapse to the
    /// first component found, so a duplicate alias from a later extension is silently ignored
    /// rather than throwing from ToDictionary.
    /// </summary>
    private static readonly Lazy<IDictionary<string, ExtensionConfigurationVariable>> allConfigurationVariable = new(
        () => (from e in ExtensionsManager.GetExtensions()
               from c in e.AllComponents
               where (c.ComponentBaseType == typeof(VariableFunction)) &&
               Attribute.IsDefined(c.ComponentType!, typeof(ExtensionConfigurationVariableAttribute)) &&
               Attribute.IsDefined(c.ComponentType!, typeof(ScriptAliasAttribute))
               select new ExtensionConfigurationVariable(c)).GroupBy(v => v.Name, StringComparer.OrdinalIgnoreCase).Select(g => g.First()).ToDictionary(v => v.Name, StringComparer.OrdinalIgnoreCase),
        LazyThreadSafetyMode.PublicationOnly
    );

    /// <summary>
    /// Gets the variable name.
    /// </summary>
    public string Name { get; }
    /// <summary>
    /// Gets the variable's data type.
    /// </summary>
    public ExpectedValueDataType Type { get; }
    /// <summary>
    /// Gets the <see cref="IVariableSuggestionProvider"/> for this variable.
    /// </summary>
    public Type? SuggestionProvider { get; }
    /// <summary>
    /// Gets a value indicating whether a value must be provided for this variable.
    /// </summary>
    public bool Required { get; }
    /// <summary>
    /// Gets the variable description.
    /// </summary>
    public string? Description { get; }
    /// <summary>
    /// Gets the variable's default value.
    /// </summary>
    public string? DefaultValue { get; }
    /// <summary>
    /// Gets the name of the extension that declared this configuration setting.
    /// </summary>
    public string ExtensionName { get; }
    /// <summary>
    /// Gets the BuildMaster variables that correspond to this extension variable.
    /// </summary>
    public IList<Data.Tables.Variables> GetConfigurationVariables() => [.. Data.DB.Context.Default.Variables_GetVariables().Where(v => string.Equals(v.Variable_Name, this.Name, StringComparison.OrdinalIgnoreCase))];
    /// <summary>
    /// Gets a value indicating whether the specified variable is defined as an extension configuration variable.
    /// </summary>
    /// <param name="name">Name of the variable.</param>
    public static bool IsDefined(string name) => allConfigurationVariable.Value.ContainsKey(name);
    /// <summary>
    /// Gets the extension variable metadata for the specified variable.
    /// </summary>
    /// <param name="variableName">Name of the variable.</param>
    /// <returns>ExtensionConfigurationVariable instance.</returns>
    public static ExtensionConfigurationVariable GetExtensionVariable(string variableName) => allConfigurationVariable.Value[variableName];
    /// <summary>
    /// Gets all asset extension configuration variables.
    /// </summary>
    /// <returns>All extension configuration variables.</returns>
    public static IList<ExtensionConfigurationVariable> GetAllExtensionVariables() => [.. allConfigurationVariable.Value.Values];
    /// <summary>
    /// Gets all asset extension configuration variables for the specified extension.
    /// </summary>
    /// <returns>All extension configuration variables for the specified extension.</returns>
    public static IList<ExtensionConfigurationVariable> GetExtensionVariables(string extensionName) => [.. allConfigurationVariable.Value.Values.Where(e => string.Equals(extensionName, e.ExtensionName, StringComparison.OrdinalIgnoreCase))];
    /// <summary>
    /// Constructs an ExtensionConfigurationVariable from an extension component.
    /// </summary>
    /// <param name="component">Component to reflect upon.</param>
    public ExtensionConfigurationVariable(ExtensionComponent component)
    {
        // Both attributes are guaranteed by the filter in the lookup above, which is why the
        // null-forgiving reads below are relied upon; constructing one from any other component
        // would throw.
        var componentType = component.ComponentType;
        var configVarAttr = componentType.GetCustomAttribute<ExtensionConfigurationVariableAttribute>()!;
        var aliasAttr = componentType.GetCustomAttribute<ScriptAliasAttribute>()!;

        // The script alias, not the type name, becomes the variable name and the dictionary key.
        this.Name = aliasAttr.Alias;
        this.Type = configVarAttr.Type;
        this.SuggestionProvider = configVarAttr.SuggestionProvider;
        this.Required = configVarAttr.Required;
        this.Description = componentType.GetCustomAttribute<DescriptionAttribute>()?.Description;
        // A default value of any type is stored as its string form; a null default stays null.
        this.DefaultValue = componentType.GetCustomAttribute<DefaultValueAttribute>()?.Value?.ToString();
        this.ExtensionName = component.ExtensionName;
    }
}
