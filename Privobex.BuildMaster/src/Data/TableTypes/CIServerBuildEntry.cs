using Microsoft.Data.SqlClient.Server;
using static Privobex.BuildMaster.Data.TableTypes.TableTypeRecord;

namespace Privobex.BuildMaster.Data.TableTypes;

/// <summary>
/// One build seen on a CI server, sent to CIServerBuilds_EnsureBuilds.
/// </summary>
public sealed class CIServerBuildEntry : ICIServerBuildEntry
{
    public string CIBuild_Id { get; set; }
    public string CIBuild_Number { get; set; }
    public string CIBuild_Url { get; set; }
    public DateTime? CIBuild_Date { get; set; }
    public string Scope_Text { get; set; }
    public string Status_Text { get; set; }
    public int? LastImported_Build_Id { get; set; }

    public SqlDataRecord ToSqlDataRecord() => Create(
        (VarChar("CIBuild_Id", 200), this.CIBuild_Id),
        (VarChar("CIBuild_Number", 200), this.CIBuild_Number),
        (VarChar("CIBuild_Url", 1000), this.CIBuild_Url),
        (DateTime("CIBuild_Date"), this.CIBuild_Date),
        (VarChar("Scope_Text", 200), this.Scope_Text),
        (VarChar("Status_Text", 200), this.Status_Text),
        (Int("LastImported_Build_Id"), this.LastImported_Build_Id)
    );
}
