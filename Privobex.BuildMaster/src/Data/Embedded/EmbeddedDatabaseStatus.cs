/*
 * Lists three states an embedded database can report.
 */
namespace Privobex.BuildMaster.Data.Embedded;

public enum EmbeddedDatabaseStatus
{
    OK,
    Stopped,
    Error
}
