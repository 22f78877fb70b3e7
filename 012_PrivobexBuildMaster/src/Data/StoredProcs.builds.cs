using Privobex.BuildMaster.Data.StoredProcedures;

namespace Privobex.BuildMaster.Data;

/// <summary>
/// The older calls of the older build, release and configuration file pages.
/// </summary>
public static partial class StoredProcs
{
    public static Releases_GetReleaseNote Releases_GetReleaseNote(int? Application_Id, string Release_Number, int? ReleaseNote_Sequence) => new(Application_Id, Release_Number, ReleaseNote_Sequence);
}
