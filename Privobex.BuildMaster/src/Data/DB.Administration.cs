namespace Privobex.BuildMaster.Data
{
    /// <summary>
    /// Older calls of the administration pages, joined to the current schema.
    /// </summary>
    public static partial class DB
    {
        /// <summary>
        /// Gives a new directory (a hybrid one) the privileges granted through the directory it is made of.
        /// Privileges are not kept per directory (see <see cref="Security_AddPrivilege(int?, int?, string, string, int?, int?, int?, int?, string)"/>):
        /// those of principals of <paramref name="From_UserDirectory_Id"/> already hold in <paramref name="UserDirectory_Id"/>,
        /// so nothing is written.
        /// </summary>
        public static void Security_CopyDirectoryPrivileges(int? UserDirectory_Id, int? From_UserDirectory_Id)
        {
        }
    }
}
