using System.Collections;
using Privobex.Data;

namespace Privobex.BuildMaster.Data
{
    public static partial class DB
    {
        public sealed partial class Context
        {
            private static partial class ArgFactory
            {
                /// <summary>
                /// Generic form some callers name: the rows go to the same table-valued parameter.
                /// </summary>
                public static GenericDbParameter[] RemoteRepositories_UpdateRemoteRepository<TRemoteRepositoryBranchData>(int? SecureResource_Id, IEnumerable<TRemoteRepositoryBranchData> RemoteRepositoryBranchData_Table)
                    where TRemoteRepositoryBranchData : TableTypes.IRemoteRepositoryBranchData
                    => RemoteRepositories_UpdateRemoteRepository(SecureResource_Id, (IEnumerable)RemoteRepositoryBranchData_Table);

                /// <summary>
                /// Generic form some callers name: the rows go to the same table-valued parameter.
                /// </summary>
                public static GenericDbParameter[] ResourceMonitors_UpdateStates<TResourceMonitorStateData>(int? ResourceMonitor_Id, IEnumerable<TResourceMonitorStateData> ResourceMonitorStateData_Table, string LastRunErrorMessage_Text, string LastRunErrorStack_Text)
                    where TResourceMonitorStateData : TableTypes.IResourceMonitorStateData
                    => ResourceMonitors_UpdateStates(ResourceMonitor_Id, (IEnumerable)ResourceMonitorStateData_Table, LastRunErrorMessage_Text, LastRunErrorStack_Text);
            }
        }
    }
}
