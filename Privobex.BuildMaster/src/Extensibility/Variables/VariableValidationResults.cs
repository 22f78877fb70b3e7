namespace Privobex.BuildMaster.Extensibility.Variables;

/// <summary>
/// The outcome of <see cref="VariableBase.Validate"/>.
/// </summary>
public enum VariableValidationResults
{
    Valid,
    Invalid
}
