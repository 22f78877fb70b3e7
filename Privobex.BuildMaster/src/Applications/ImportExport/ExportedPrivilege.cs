/*
 * Flattens one privilege row into names and codes, such as principal, role and environment, for
 * export; the empty constructor serves deserialization.
 */
using Privobex.BuildMaster.Data.Tables;
using Newtonsoft.Json;

namespace Privobex.BuildMaster.Applications.ImportExport;

[JsonObject]
public sealed class ExportedPrivilege
{
    public ExportedPrivilege()
    {
    }
    public ExportedPrivilege(Privileges_Extended p)
    {
        this.Principal = p.Principal_Name;
        // The principal type and privilege type codes are copied exactly as stored, with no
        // translation into labels.
        this.PrincipalType = p.PrincipalType_Code;
        this.PrivilegeType = p.PrivilegeType_Code;
        this.Role = p.Role_Name;
        this.Environment = p.Environment_Name;
    }

    public string Principal { get; set; }
    public string PrincipalType { get; set; }
    public string PrivilegeType { get; set; }
    public string Role { get; set; }
    public string Environment { get; set; }
}
