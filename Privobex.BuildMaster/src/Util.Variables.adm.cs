using Privobex.BuildMaster.Web.Security;
using Privobex.Security;

namespace Privobex.BuildMaster
{
    public static partial class Util
    {
        public static partial class Variables
        {
            /// <summary>Throws unless the current user may manage variables at the older system variable's scope.</summary>
            public static void ValidateManagePermissions(Data.Tables.VariableDefinitions_Extended definition)
            {
                var task = ManageTask(definition.ApplicationGroup_Id, definition.Application_Id ?? definition.Deployable_Id, definition.Environment_Id, null, definition.Server_Id);
                WebUserContext.ValidatePrivileges(task, definition.ApplicationGroup_Id, definition.Application_Id, definition.Environment_Id, definition.Server_Id);
            }
        }
    }
}
