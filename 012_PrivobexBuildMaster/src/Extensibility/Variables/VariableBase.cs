namespace Privobex.BuildMaster.Extensibility.Variables;

/// <summary>
/// A variable type of the older model: its settings are persistent properties, stored as
/// persisted-object XML.
/// </summary>
public abstract class VariableBase : IExtensible
{
}
