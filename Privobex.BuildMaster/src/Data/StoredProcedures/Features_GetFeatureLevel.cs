namespace Privobex.BuildMaster.Data.StoredProcedures;

public sealed class Features_GetFeatureLevel(string Feature_Code, int? Application_Id, int? Feature_Level)
{
    /// <summary>
    /// The level the procedure returned in its output parameter, once executed.
    /// </summary>
    public int? Feature_Level { get; private set; } = Feature_Level;

    public void ExecuteNonQuery() => this.Feature_Level = DB.Features_GetFeatureLevel(Feature_Code, Application_Id, this.Feature_Level);
}
