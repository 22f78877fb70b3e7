using System.ComponentModel;

namespace Privobex.BuildMaster.Extensibility.Variables;

/// <summary>
/// A variable that takes any text.
/// </summary>
[DisplayName("Text")]
[Description("A variable that takes any text.")]
public sealed class FreeTextVariable : VariableBase
{
}
