namespace Privobex.BuildMaster.Data.Tables;

/// <summary>
/// A row of Privileges_Extended, with the columns its readers use.
/// </summary>
public sealed partial class Privileges_Extended
{
    public int? ApplicationGroup_Id { get; set; }
    public string ApplicationGroup_Name { get; set; }
    public int? Application_Id { get; set; }
    public string Application_Name { get; set; }
    public int? Environment_Id { get; set; }
    public string Environment_Name { get; set; }
    public string PrincipalType_Code { get; set; }
    public string Principal_Name { get; set; }
    public string PrivilegeType_Code { get; set; }
    public int Privilege_Id { get; set; }
    public int Role_Id { get; set; }
    public string Role_Name { get; set; }
}
