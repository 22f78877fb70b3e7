namespace Privobex.BuildMaster.Data
{
    /// <summary>
    /// Older calls of the build and promotion pages, joined to the current wrappers.
    /// </summary>
    public static partial class DB
    {
        public sealed partial class Context
        {
            /// <summary>The container with the id, or null.</summary>
            public async System.Threading.Tasks.Task<Tables.Containers_Extended> Containers_GetContainerAsync(int? Container_Id)
                => (await this.Containers_GetContainersAsync().ConfigureAwait(false)).FirstOrDefault(c => c.Container_Id == Container_Id);
        }
    }
}
