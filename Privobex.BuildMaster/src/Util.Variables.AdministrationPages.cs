using Privobex.BuildMaster.Web.Security;

namespace Privobex.BuildMaster
{
    public static partial class Util
    {
        public static partial class Variables
        {
            /// <summary>Throws unless the current user may manage variables at the declaration's scope (its application and environment).</summary>
            public static void ValidateManagePermissions(Data.Tables.VariableDeclarations declaration)
            {
                var task = ManageTask(null, declaration.Application_Id, declaration.Scoped_Environment_Id, null, null);
                WebUserContext.ValidatePrivileges(task, null, declaration.Application_Id, declaration.Scoped_Environment_Id, null);
            }
        }
    }
}
