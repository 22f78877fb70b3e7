/*
 * Release records in two sizes: a compact interface with identifiers, number, name, status and
 * pipeline, and a full interface that adds notes, dates, cancellation details and ordering data.
 */
using Privobex.Data;

namespace Privobex.BuildMaster.Data;

public interface IReleaseDataMini
{
    int Application_Id { get; }
    string? Release_Number { get; }
    string? ReleaseStatus_Name { get; }
    string? Release_Name { get; }
    int Release_Id { get; }
    string? Pipeline_Name { get; }
}

/// <summary>
/// Inherits every member of IReleaseDataMini, so a full record can be passed wherever the compact
/// one is expected.
/// </summary>
public interface IReleaseData : IReleaseDataMini
{
    string? Notes_Text { get; }
    DateTime? Target_Date { get; }
    string? CreatedBy_User_Name { get; }
    DateTime? CreatedOn_Date { get; }
    string? ModifiedBy_User_Name { get; }
    DateTime? ModifiedOn_Date { get; }
    string? CancelledBy_User_Name { get; }
    string? CancelledReason_Text { get; }
    DateTime? CancelledOn_Date { get; }
    /// <summary>
    /// Release_Sequence is a non-nullable long, unlike the nullable audit fields.
    /// </summary>
    long Release_Sequence { get; }
    string? Furthest_Build_Number { get; }
    string? Application_Name { get; }
}
