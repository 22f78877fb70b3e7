using Privobex.BuildMaster.Data.StoredProcedures;

namespace Privobex.BuildMaster.Data;

public static partial class StoredProcs
{
    public static DatabaseChangeScripts_LogExecution DatabaseChangeScripts_LogExecution(int? Script_Id, string Success_Indicator, string Log_Text, int? Execution_Id, int? DatabaseConnection_Id, int? ScriptExecution_Id)
        => new(Script_Id, Success_Indicator, Log_Text, Execution_Id, DatabaseConnection_Id, ScriptExecution_Id);
    public static Security_IsAuthorizedForAnyTask Security_IsAuthorizedForAnyTask(int? Directory_Provider_Id, string User_Name, string GroupNames_Csv, int? Application_Id)
        => new(Directory_Provider_Id, User_Name, GroupNames_Csv, Application_Id);
    public static Providers_GetProvidersOfServer Providers_GetProviders(string ProviderType_Code, int? ExecuteOn_Server_Id, string Internal_Indicator)
        => new(ProviderType_Code, ExecuteOn_Server_Id, Internal_Indicator);
    /// <summary>The older pages' call, naming the user directory; privileges are not kept per directory (see <see cref="DB.Security_AddPrivilege(int?, int?, string, string, int?, int?, int?, int?, string)"/>).</summary>
    public static Security_AddPrivilege Security_AddPrivilege(int? Privilege_Id, int? UserDirectory_Id, string Principal_Name, string PrincipalType_Code, int? Role_Id, int? ApplicationGroup_Id, int? Application_Id, int? Environment_Id, string PrivilegeType_Code)
        => new(Privilege_Id, Principal_Name, PrincipalType_Code, Role_Id, ApplicationGroup_Id, Application_Id, Environment_Id, PrivilegeType_Code);
}
