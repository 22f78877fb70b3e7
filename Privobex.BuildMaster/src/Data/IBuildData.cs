/*
 * Read-only build identity; Release_Id is nullable, so a build need not have a release.
 */
namespace Privobex.BuildMaster.Data;

public interface IBuildData
{
    int Build_Id { get; }
    string Build_Number { get; }
    int? Release_Id { get; }
    string Release_Number { get; }
    int Application_Id { get; }
    string Application_Name { get; }
}
