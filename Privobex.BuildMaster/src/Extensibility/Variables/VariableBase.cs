namespace Privobex.BuildMaster.Extensibility.Variables;

/// <summary>
/// A variable type of the older model: its settings are persistent properties, stored as
/// persisted-object XML.
/// </summary>
public abstract class VariableBase : IExtensible
{
    /// <summary>
    /// The value entered for the variable.
    /// </summary>
    public string Value { get; set; }

    /// <summary>
    /// Whether <see cref="Value"/> is one the variable accepts; a variable type with rules for its
    /// values overrides this, any value is valid otherwise.
    /// </summary>
    public virtual VariableValidationResults Validate() => VariableValidationResults.Valid;
}
