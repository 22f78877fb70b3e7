using Privobex.Data;

namespace Privobex.BuildMaster.Data
{
    public static partial class DB
    {
        public sealed partial class Context
        {
            /// <summary>
            /// Variables_CreateOrUpdateVariable under the older argument names the infrastructure import uses
            /// (the value's type code as Value_Text, the value as Value_Blob, the role as Server_Role_Id). The
            /// schema has no deployable scope or promotable variables: those arguments are not stored.
            /// </summary>
            public Task<int?> Variables_CreateOrUpdateVariableAsync(string Variable_Name, string Value_Text, byte[] Value_Blob, int? Environment_Id, int? Server_Role_Id, int? Server_Id, int? Application_Id, int? Deployable_Id, bool Sensitive_Indicator, bool Promotable_Indicator)
                => this.Variables_CreateOrUpdateVariableAsync(Variable_Name, Value_Text, Value_Blob, Environment_Id, Server_Role_Id, Server_Id, null, Application_Id, Sensitive_Indicator ? YNIndicator.Yes : YNIndicator.No);
        }
    }
}
