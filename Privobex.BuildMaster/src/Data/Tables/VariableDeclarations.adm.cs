namespace Privobex.BuildMaster.Data.Tables;

/// <summary>Whether the declared variable's default value is hidden on the variables overview.</summary>
public sealed partial class VariableDeclarations
{
    public bool Sensitive_Indicator { get; set; }
}
