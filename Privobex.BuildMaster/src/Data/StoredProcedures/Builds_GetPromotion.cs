using System.Data;

namespace Privobex.BuildMaster.Data.StoredProcedures;

/// <summary>
/// Runs Builds_GetPromotion through <see cref="DB.Builds_GetPromotion"/>.
/// </summary>
public sealed class Builds_GetPromotion(int? Promotion_Id)
{
    /// <summary>
    /// The row, if there is one, as the rows of the result.
    /// </summary>
    public IEnumerable<Tables.BuildPromotions_Extended> Execute()
    {
        var row = DB.Builds_GetPromotion(Promotion_Id);
        return row != null ? [row] : [];
    }
    public DataRow ExecuteDataRow() => ResultForms.Row(this.Execute());
}
