/*
 * Read-only note record tied to an application, and optionally to a release or build, with audit
 * names and dates.
 */
namespace Privobex.BuildMaster.Data;

public interface INoteData
{
    int Application_Id { get; }
    string? Application_Name { get; }
    int? Build_Id { get; }
    string? Build_Number { get; }
    string? CreatedBy_User_Name { get; }
    DateTime CreatedOn_Date { get; }
    string? ModifiedBy_User_Name { get; }
    DateTime ModifiedOn_Date { get; }
    string? Notes_Text { get; }
    int? Release_Id { get; }
    string? Release_Name { get; }
    string? Release_Number { get; }
    /// <summary>
    /// Sequence is non-nullable, unlike the optional release and build links.
    /// </summary>
    int Sequence { get; }
}
