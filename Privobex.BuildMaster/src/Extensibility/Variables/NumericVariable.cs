using System.ComponentModel;

namespace Privobex.BuildMaster.Extensibility.Variables;

/// <summary>
/// A variable whose value must be a whole number.
/// </summary>
[DisplayName("Numeric")]
[Description("A variable whose value must be a whole number.")]
public sealed class NumericVariable : VariableBase
{
    public override VariableValidationResults Validate() => long.TryParse(this.Value, out _) ? VariableValidationResults.Valid : VariableValidationResults.Invalid;
}
