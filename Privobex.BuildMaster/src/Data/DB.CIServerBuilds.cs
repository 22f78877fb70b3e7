using System.Collections.Generic;
namespace Privobex.BuildMaster.Data
{
    public static partial class DB
    {
        /// <summary>
        /// Adds unknown continuous integration builds to the database.
        /// </summary>
        /// <param name="SecureResource_Id">Secure resource ID identifying the CI server.</param>
        /// <param name="Build_Entries">Table containing the builds to add or update.</param>
        public static void CIServerBuilds_EnsureBuilds<TCIServerBuildEntry>(System.Nullable<int> SecureResource_Id, System.Collections.Generic.IEnumerable<TCIServerBuildEntry> Build_Entries) where TCIServerBuildEntry : TableTypes.ICIServerBuildEntry
        {
            // Build_Entries is passed to the context as a table of entries for SecureResource_Id;
            // the generic constraint makes sure each entry has the ICIServerBuildEntry shape.
            Context.Default.CIServerBuilds_EnsureBuilds(SecureResource_Id, Build_Entries);
        }
        /// <summary>
        /// Adds unknown continuous integration builds to the database.
        /// </summary>
        /// <param name="SecureResource_Id">Secure resource ID identifying the CI server.</param>
        /// <param name="Build_Entries">Table containing the builds to add or update.</param>
        public static System.Threading.Tasks.Task CIServerBuilds_EnsureBuildsAsync<TCIServerBuildEntry>(System.Nullable<int> SecureResource_Id, System.Collections.Generic.IEnumerable<TCIServerBuildEntry> Build_Entries) where TCIServerBuildEntry : TableTypes.ICIServerBuildEntry
        {
            // The enumerable is handed to the context without being copied, so it must not change
            // until the returned task completes.
            return Context.Default.CIServerBuilds_EnsureBuildsAsync(SecureResource_Id, Build_Entries);
        }
        /// <summary>
        /// Retrieves CI builds from the specified server.
        /// </summary>
        /// <param name="SecureResource_Id">Secure resource ID identifying the CI server.</param>
        /// <param name="CIBuild_Id">Identifier for a specific CI build.</param>
        public static Tables.CIServerBuilds_Extended CIServerBuilds_GetBuild(System.Nullable<int> SecureResource_Id, string CIBuild_Id)
        {
            // A build is identified by both the server's secure resource ID and its string build
            // ID, so the same build ID on different servers refers to different rows.
            return Context.Default.CIServerBuilds_GetBuild(SecureResource_Id, CIBuild_Id);
        }
        /// <summary>
        /// Retrieves CI builds from the specified server.
        /// </summary>
        /// <param name="SecureResource_Id">Secure resource ID identifying the CI server.</param>
        /// <param name="CIBuild_Id">Identifier for a specific CI build.</param>
        public static System.Threading.Tasks.Task<Tables.CIServerBuilds_Extended> CIServerBuilds_GetBuildAsync(System.Nullable<int> SecureResource_Id, string CIBuild_Id)
        {
            // Both key parts are passed unchanged to the async call, in the same order as the
            // synchronous overload.
            return Context.Default.CIServerBuilds_GetBuildAsync(SecureResource_Id, CIBuild_Id);
        }
        /// <summary>
        /// Retrieves CI builds from the specified server.
        /// </summary>
        /// <param name="SecureResource_Id">Secure resource ID identifying the CI server.</param>
        /// <param name="Row_Count">Specifies the number of recent builds to retrieve.</param>
        public static System.Collections.Generic.IList<Tables.CIServerBuilds_Extended> CIServerBuilds_GetBuilds(System.Nullable<int> SecureResource_Id, System.Nullable<int> Row_Count = null)
        {
            // Row_Count caps how many recent builds come back; leaving it null sends null and
            // leaves the limit to the procedure.
            return System.Linq.Enumerable.ToList(Context.Default.CIServerBuilds_GetBuilds(SecureResource_Id, Row_Count));
        }
        /// <summary>
        /// Retrieves CI builds from the specified server.
        /// </summary>
        /// <param name="SecureResource_Id">Secure resource ID identifying the CI server.</param>
        /// <param name="Row_Count">Specifies the number of recent builds to retrieve.</param>
        public static System.Threading.Tasks.Task<System.Collections.Generic.IList<Tables.CIServerBuilds_Extended>> CIServerBuilds_GetBuildsAsync(System.Nullable<int> SecureResource_Id, System.Nullable<int> Row_Count = null)
        {
            // The task is returned without awaiting, so the list is only available once the caller
            // awaits it.
            return Context.Default.CIServerBuilds_GetBuildsAsync(SecureResource_Id, Row_Count);
        }
    }
}
