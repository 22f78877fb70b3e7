namespace Privobex.BuildMaster.Data.Tables;

/// <summary>
/// The build a variable belongs to (read by the build overview's delete action).
/// </summary>
public sealed partial class BuildVariables
{
    public int Build_Id { get; set; }
}
