using System.Threading;
using System.Threading.Tasks;
using Privobex.BuildMaster.Data;
using Privobex.Serialization;

namespace Privobex.BuildMaster.ClusterManagement
{
    /// <summary>
    /// The cluster node id of one kind of node (service or web) in this process: registered once
    /// with the node's name and configuration, then reused until an update is forced.
    /// </summary>
    internal sealed class ClusterNodeConfigurationState
    {
        private readonly SemaphoreSlim sync = new(1, 1);
        private int? id;

        public async ValueTask<int?> GetOrUpdateId(string nodeTypeCode, bool forceUpdate)
        {
            if (!forceUpdate && this.id != null)
                return this.id;

            await this.sync.WaitAsync().ConfigureAwait(false);
            try
            {
                if (forceUpdate || this.id == null)
                {
                    this.id = await DB.ClusterNodes_CreateOrUpdateAsync(
                        ClusterNodeConfiguration.NodeName,
                        nodeTypeCode,
                        Persistence.SerializeToPersistedObjectXml(ClusterNodeConfiguration.Current),
                        this.id
                    ).ConfigureAwait(false);
                }

                return this.id;
            }
            finally
            {
                this.sync.Release();
            }
        }
    }
}
