namespace Privobex.BuildMaster.Data.StoredProcedures;

/// <summary>
/// Whether a user of a directory, or one of its groups, holds any privilege (for the application,
/// when one is given), through <see cref="DB.Security_GetPrivileges(string)"/>.
/// </summary>
public sealed class Security_IsAuthorizedForAnyTask(int? Directory_Provider_Id, string User_Name, string GroupNames_Csv, int? Application_Id)
{
    /// <summary>
    /// <see cref="Domains.YN.Yes"/> when a privilege names the user, or a group of
    /// <c>GroupNames_Csv</c>; otherwise <see cref="Domains.YN.No"/>. The privileges are not kept
    /// per directory, so every directory's principals are matched by name.
    /// </summary>
    public string Execute()
    {
        var groups = (GroupNames_Csv ?? string.Empty).Split([','], StringSplitOptions.RemoveEmptyEntries).Select(g => g.Trim()).ToList();
        var any = DB.Security_GetPrivileges()
            .Where(p => Application_Id == null || p.Application_Id == null || p.Application_Id == Application_Id)
            .Any(p => p.PrincipalType_Code == "U" ? string.Equals(p.Principal_Name, User_Name, StringComparison.OrdinalIgnoreCase)
                : groups.Contains(p.Principal_Name, StringComparer.OrdinalIgnoreCase));
        return any ? Domains.YN.Yes : Domains.YN.No;
    }
}
