using System.Collections.Generic;
using System.Threading.Tasks;
using Privobex.Data;

namespace Privobex.BuildMaster.Data
{
    public static partial class DB
    {
        partial class Context
        {
            /// <summary>Calls dbo.Containers_CreateContainer stored procedure.</summary>
            /// <param name="Repository_Name">Will be matched based on equality.</param>
            /// <param name="SecureResource_Name">Will be matched based on equality.</param>
            /// <param name="Tag_Name">Will be matched based on equality.</param>
            /// <param name="Build_Id">Will be matched based on equality.</param>
            /// <param name="AddedToBuildIn_Execution_Id">Will be matched based on equality.</param>
            /// <param name="Image_Digest">Will be matched based on equality.</param>
            /// <param name="Active_Indicator">Will be matched based on equality.</param>
            /// <param name="Container_Id">Will be matched based on equality.</param>
            /// <exception cref="SqlException">SQL server error.</exception>
            public int? Containers_CreateContainer(string Repository_Name, string SecureResource_Name, string Tag_Name, int? Build_Id = default(int?), int? AddedToBuildIn_Execution_Id = default(int?), string Image_Digest = default(string), YNIndicator? Active_Indicator = default(YNIndicator?), int? Container_Id = default(int?))
            {
                var args = ArgFactory.Containers_CreateContainer(Repository_Name, SecureResource_Name, Tag_Name, Build_Id, AddedToBuildIn_Execution_Id, Image_Digest, Active_Indicator, Container_Id);
                // The 7 is the zero-based position of Container_Id among the eight arguments
                // (Repository_Name is 0 … Container_Id is 7). Reordering the parameters requires
                // updating this index.
                return this.ExecuteScalar<int?>("Containers_CreateContainer", args, 7);
            }
            /// <summary>Calls dbo.Containers_CreateContainer stored procedure.</summary>
            /// <param name="Repository_Name">Will be matched based on equality.</param>
            /// <param name="SecureResource_Name">Will be matched based on equality.</param>
            /// <param name="Tag_Name">Will be matched based on equality.</param>
            /// <param name="Build_Id">Will be matched based on equality.</param>
            /// <param name="AddedToBuildIn_Execution_Id">Will be matched based on equality.</param>
            /// <param name="Image_Digest">Will be matched based on equality.</param>
            /// <param name="Active_Indicator">Will be matched based on equality.</param>
            /// <param name="Container_Id">Will be matched based on equality.</param>
            /// <exception cref="SqlException">SQL server error.</exception>
            public Task<int?> Containers_CreateContainerAsync(string Repository_Name, string SecureResource_Name, string Tag_Name, int? Build_Id = default(int?), int? AddedToBuildIn_Execution_Id = default(int?), string Image_Digest = default(string), YNIndicator? Active_Indicator = default(YNIndicator?), int? Container_Id = default(int?))
            {
                var args = ArgFactory.Containers_CreateContainer(Repository_Name, SecureResource_Name, Tag_Name, Build_Id, AddedToBuildIn_Execution_Id, Image_Digest, Active_Indicator, Container_Id);
                // This must use the same index 7 as the synchronous overload.
                return this.ExecuteScalarAsync<int?>("Containers_CreateContainer", args, 7);
            }

            /// <summary>Calls dbo.Containers_DeleteContainer stored procedure.</summary>
            /// <param name="Container_Id">Will be matched based on equality.</param>
            /// <exception cref="SqlException">SQL server error.</exception>
            public void Containers_DeleteContainer(int? Container_Id)
            {
                var args = ArgFactory.Containers_DeleteContainer(Container_Id);
                this.ExecuteNonQuery("Containers_DeleteContainer", args);
            }
            /// <summary>Calls dbo.Containers_DeleteContainer stored procedure.</summary>
            /// <param name="Container_Id">Will be matched based on equality.</param>
            /// <exception cref="SqlException">SQL server error.</exception>
            public Task Containers_DeleteContainerAsync(int? Container_Id)
            {
                var args = ArgFactory.Containers_DeleteContainer(Container_Id);
                return this.ExecuteNonQueryAsync("Containers_DeleteContainer", args);
            }

            /// <summary>Calls dbo.Containers_GetContainers stored procedure.</summary>
            /// <param name="Repository_Name">Will be matched based on equality.</param>
            /// <param name="SecureResource_Name">Will be matched based on equality.</param>
            /// <param name="Tag_Name">Will be matched based on equality.</param>
            /// <param name="Application_Id">Will be matched based on equality.</param>
            /// <param name="Build_Id">Will be matched based on equality.</param>
            /// <exception cref="SqlException">SQL server error.</exception>
            public IEnumerable<Tables.Containers_Extended> Containers_GetContainers(string Repository_Name = default(string), string SecureResource_Name = default(string), string Tag_Name = default(string), int? Application_Id = default(int?), int? Build_Id = default(int?))
            {
                var args = ArgFactory.Containers_GetContainers(Repository_Name, SecureResource_Name, Tag_Name, Application_Id, Build_Id);
                // All five filters default to null, so a call with no arguments passes only nulls
                // to the procedure.
                return this.EnumerateTable<Tables.Containers_Extended>("Containers_GetContainers", args);
            }
            /// <summary>Calls dbo.Containers_GetContainers stored procedure.</summary>
            /// <param name="Repository_Name">Will be matched based on equality.</param>
            /// <param name="SecureResource_Name">Will be matched based on equality.</param>
            /// <param name="Tag_Name">Will be matched based on equality.</param>
            /// <param name="Application_Id">Will be matched based on equality.</param>
            /// <param name="Build_Id">Will be matched based on equality.</param>
            /// <exception cref="SqlException">SQL server error.</exception>
            public Task<IList<Tables.Containers_Extended>> Containers_GetContainersAsync(string Repository_Name = default(string), string SecureResource_Name = default(string), string Tag_Name = default(string), int? Application_Id = default(int?), int? Build_Id = default(int?))
            {
                var args = ArgFactory.Containers_GetContainers(Repository_Name, SecureResource_Name, Tag_Name, Application_Id, Build_Id);
                return this.ExecuteTableAsync<Tables.Containers_Extended>("Containers_GetContainers", args);
            }

            /// <summary>Calls dbo.Containers_SetActive stored procedure.</summary>
            /// <param name="Container_Id">Will be matched based on equality.</param>
            /// <param name="Active_Indicator">Will be matched based on equality.</param>
            /// <exception cref="SqlException">SQL server error.</exception>
            public void Containers_SetActive(int? Container_Id, YNIndicator? Active_Indicator)
            {
                var args = ArgFactory.Containers_SetActive(Container_Id, Active_Indicator);
                this.ExecuteNonQuery("Containers_SetActive", args);
            }
            /// <summary>Calls dbo.Containers_SetActive stored procedure.</summary>
            /// <param name="Container_Id">Will be matched based on equality.</param>
            /// <param name="Active_Indicator">Will be matched based on equality.</param>
            /// <exception cref="SqlException">SQL server error.</exception>
            public Task Containers_SetActiveAsync(int? Container_Id, YNIndicator? Active_Indicator)
            {
                var args = ArgFactory.Containers_SetActive(Container_Id, Active_Indicator);
                return this.ExecuteNonQueryAsync("Containers_SetActive", args);
            }
        }
    }
}
