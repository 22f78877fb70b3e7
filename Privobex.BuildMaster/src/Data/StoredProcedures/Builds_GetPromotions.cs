namespace Privobex.BuildMaster.Data.StoredProcedures;

/// <summary>
/// Runs Builds_GetPromotions through <see cref="DB.Builds_GetPromotions"/>.
/// </summary>
public sealed class Builds_GetPromotions(int? Build_Id)
{
    public IList<Tables.BuildPromotions_Extended> Execute() => DB.Builds_GetPromotions(Build_Id);
}
