using Privobex.BuildMaster.Data.StoredProcedures;

namespace Privobex.BuildMaster.Data;

public static partial class StoredProcs
{
    public static Environments_CreateOrUpdateServer Environments_CreateOrUpdateServer(int? Server_Id, string Server_Name, string ServerGroup_Indicator, string Server_Description, string Operations_UserName, string Operations_Password_Text, string Active_Indicator)
        => new(Server_Id, Server_Name, ServerGroup_Indicator, Server_Description, Operations_UserName, Operations_Password_Text, Active_Indicator);
    public static StoredProcedure Environments_AddOrRemoveServerFromGroup(int? Server_Id, int? ServerGroup_Id, string AddRemove_Indicator)
        => new("Environments_AddOrRemoveServerFromGroup", Arg.Int("@Server_Id", Server_Id), Arg.Int("@ServerGroup_Id", ServerGroup_Id), Arg.YN("@AddRemove_Indicator", AddRemove_Indicator));
}
