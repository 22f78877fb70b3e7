namespace Privobex.BuildMaster.Data
{
    /// <summary>
    /// The privilege pages' calls, joined to the current Security_ procedures.
    /// </summary>
    public static partial class DB
    {
        /// <summary>
        /// Security_AddPrivilege with the directory the principal comes from; privileges are not kept per
        /// directory, so <paramref name="UserDirectory_Id"/> is not stored.
        /// </summary>
        public static int? Security_AddPrivilege(int? Privilege_Id, int? UserDirectory_Id, string Principal_Name, string PrincipalType_Code, int? Role_Id, int? ApplicationGroup_Id, int? Application_Id, int? Environment_Id, string PrivilegeType_Code)
            => Security_AddPrivilege(Privilege_Id, Principal_Name, PrincipalType_Code, Role_Id, ApplicationGroup_Id, Application_Id, Environment_Id, PrivilegeType_Code);

        /// <summary>
        /// The privileges (of one principal type, or all) as the user directory pages ask for them; privileges are
        /// not kept per directory, so <paramref name="UserDirectory_Id"/> does not narrow them.
        /// </summary>
        public static IList<Tables.Privileges_Extended> Security_GetPrivileges(int? UserDirectory_Id, string PrincipalType_Code) => Security_GetPrivileges(PrincipalType_Code);

        /// <summary>
        /// The role that holds exactly the tasks of <paramref name="Tasks_Csv"/> (task ids, comma-separated)
        /// and is named after their names, created when missing.
        /// </summary>
        public static int? Security_GetOrAddAnonymousRole(string Tasks_Csv)
        {
            var ids = Tasks_Csv.Split(',').Select(t => int.Parse(t.Trim())).Distinct().OrderBy(t => t).ToList();
            var name = string.Join(", ", Security_GetTasks().Where(t => ids.Contains(t.Task_Id)).OrderBy(t => t.Task_Id).Select(t => t.Task_Name));
            var role = Security_GetRoles(null).FirstOrDefault(r => r.Role_Name == name);
            return role?.Role_Id ?? Security_CreateOrUpdateRole(null, name, null, string.Join(",", ids));
        }
    }
}
