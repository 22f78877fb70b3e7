using BlackBox;
using Privobex.Data;
using Privobex.Extensions;
using Privobex.Extensions.PackageSources;
using TableTypes = Privobex.BuildMaster.Data.TableTypes;

namespace Privobex.BuildMaster.Data;
#nullable enable

/// <summary>
/// Provides database access methods for BuildMaster.
/// </summary>
public static partial class DB
{
    /// <summary>
    /// Gets a remote repository.
    /// </summary>
    /// <returns>Return value is the output parameters of the stored procedure.</returns>
    public static Outputs.RemoteRepositories_GetRemoteRepository RemoteRepositories_GetRemoteRepository(
        int? SecureResource_Id
    )
    {
        // The repository is keyed by SecureResource_Id, which is the same key passed to
        // UpdateRemoteRepository.
        return Context.Default.RemoteRepositories_GetRemoteRepository(
            SecureResource_Id
        );
    }
    /// <summary>
    /// Gets a remote repository.
    /// </summary>
    /// <returns>Return value is the output parameters of the stored procedure.</returns>
    public static Task<Outputs.RemoteRepositories_GetRemoteRepository> RemoteRepositories_GetRemoteRepositoryAsync(
        int? SecureResource_Id
    )
    {
        return Context.Default.RemoteRepositories_GetRemoteRepositoryAsync(
            SecureResource_Id
        );
    }

    /// <summary>
    /// Creates or updates a remote repository.
    /// </summary>
    public static void RemoteRepositories_UpdateRemoteRepository<TRemoteRepositoryBranchData>(
        int? SecureResource_Id,
        IEnumerable<TRemoteRepositoryBranchData> RemoteRepositoryBranchData_Table
    )
        where TRemoteRepositoryBranchData : TableTypes.IRemoteRepositoryBranchData
    {
        // The branch table is passed through to the procedure without being read here; the
        // constraint only requires each element to match the table type.
        Context.Default.RemoteRepositories_UpdateRemoteRepository(
            SecureResource_Id,
            RemoteRepositoryBranchData_Table
        );
    }
    /// <summary>
    /// Creates or updates a remote repository.
    /// </summary>
    public static Task RemoteRepositories_UpdateRemoteRepositoryAsync<TRemoteRepositoryBranchData>(
        int? SecureResource_Id,
        IEnumerable<TRemoteRepositoryBranchData> RemoteRepositoryBranchData_Table
    )
        where TRemoteRepositoryBranchData : TableTypes.IRemoteRepositoryBranchData
    {
        // The task is returned without awaiting, so errors appear when the caller awaits it.
        return Context.Default.RemoteRepositories_UpdateRemoteRepositoryAsync(
            SecureResource_Id,
            RemoteRepositoryBranchData_Table
        );
    }
}
