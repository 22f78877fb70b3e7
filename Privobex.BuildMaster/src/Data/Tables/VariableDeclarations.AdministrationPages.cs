namespace Privobex.BuildMaster.Data.Tables;

/// <summary>The column of a VariableDeclarations row that the permission check on deleting it reads.</summary>
public sealed partial class VariableDeclarations
{
    public int? Application_Id { get; set; }
}
