/*
 * Exposes a RaftRepository2 through the older RaftRepository API as a repository that can never be
 * written to. Read calls are forwarded to the wrapped raft, and their items and versions are
 * converted into the older types. The older API takes whole collections, so asynchronous
 * enumerations are read fully into lists before being mapped. Every call that would change items
 * or variables throws NotSupportedException. Commit does not forward to the wrapped raft. The shim
 * owns the wrapped raft and disposes it along with itself.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using Privobex.Documentation;
using Privobex.Extensibility.RaftRepositories;
using Privobex.Extensibility.UserDirectories;
using Privobex.ExecutionEngine;

namespace Privobex.BuildMaster.Rafts
{
	[Obsolete]
    internal sealed class RaftRepositoryShim : RaftRepository
    {
        /// <summary>
        /// Wrapped repository, never null once constructed.
        /// </summary>
        private readonly RaftRepository2 raft;

        /// <summary>
        /// The cast to object makes the null test a reference check. A null raft gives null instead
        /// of a shim, so calls that find no raft can return their result directly.
        /// </summary>
        public static RaftRepository Wrap(RaftRepository2 raft)
        {
            return (object)raft != null ? new RaftRepositoryShim(raft) : null;
        }
        /// <summary>
        /// Copies the item's fields one by one into the older item type. A null item stays null, so
        /// lookups for missing items return null instead of failing.
        /// </summary>
        public static RaftItem WrapItem(RaftItem2 item)
        {
            return item != null
                ? new RaftItem(item.ItemType, item.ItemName, item.LastWriteTime, item.ModifiedByUser, item.ItemSize, item.ItemVersion)
                : null;
        }
        public static RaftItemVersion WrapVersion(RaftItem2 item)
        {
            return item != null
                ? new RaftItemVersion(item.ItemVersion, item.LastWriteTime, item.ModifiedByUser)
                : null;
        }

        public RaftRepositoryShim(RaftRepository2 raft)
        {
            this.raft = raft ?? throw new ArgumentNullException(nameof(raft));
        }

        public override Task CommitAsync(IUserDirectoryUser user) => PrivobexLib.NullTask;
        public override Task DeleteRaftItemAsync(RaftItemType type, string name) => throw new NotSupportedException("cannot modify this raft");
        public override Task<bool> DeleteVariableAsync(RuntimeVariableName name) => throw new NotSupportedException("cannot modify this raft");
        public override RichDescription GetDescription() => this.raft.GetDescription();
        /// <summary>
        /// Reads the whole asynchronous sequence into a list before returning it.
        /// </summary>
        public override async Task<IEnumerable<string>> GetProjectsAsync(bool recursive) => await this.raft.GetProjectsAsync(recursive).ToListAsync(); // the present raft enumerates asynchronously
        public override async Task<RaftRepository> GetProjectScopedRaftRepositoryAsync(string project) => Wrap(await this.raft.GetProjectScopedRaftRepositoryAsync(project));
        public override async Task<RaftItem> GetRaftItemAsync(RaftItemType type, string name, string version) => WrapItem(await this.raft.GetRaftItemAsync(type, name, version));
        public override async Task<IEnumerable<RaftItem>> GetRaftItemsAsync() => (await this.raft.GetRaftItemsAsync().ToListAsync()).Select(WrapItem); // as above
        public override async Task<IEnumerable<RaftItem>> GetRaftItemsAsync(RaftItemType type) => (await this.raft.GetRaftItemsAsync(type).ToListAsync()).Select(WrapItem); // as above
        public override async Task<IEnumerable<RaftItemVersion>> GetRaftItemVersionsAsync(RaftItemType type, string name) => (await this.raft.GetRaftItemVersionsAsync(type, name).ToListAsync()).Select(WrapVersion); // as above
        public override async Task<Stream> OpenRaftItemAsync(RaftItemType type, string name, FileMode fileMode, FileAccess fileAccess, string version)
        {
            // HasFlag rejects ReadWrite as well as Write, because ReadWrite contains the Write
            // bit. Only Read gets through, and fileMode is not used.
            if (fileAccess.HasFlag(FileAccess.Write))
                throw new NotSupportedException("cannot modify this raft");

            // If no item matches, the stream result is null rather than an exception.
            var item = await this.raft.GetRaftItemAsync(type, name, version);
            return item?.OpenRead();
        }
        public override Task<IReadOnlyDictionary<RuntimeVariableName, string>> GetVariablesAsync() => this.raft.GetVariablesAsync();
        public override Task SetVariableAsync(RuntimeVariableName name, string value) => throw new NotSupportedException("cannot modify this raft");

        public override bool SupportsVersioning => this.raft.SupportsVersioning;
        /// <summary>
        /// Always true, whatever the wrapped raft reports, because all writes are rejected.
        /// </summary>
        public override bool IsReadOnly => true;
        public override Task<Privobex.Extensibility.ConfigurationTestResult> TestConfigurationAsync() => this.raft.TestConfigurationAsync();
        public override string ToString() => this.raft.ToString();
        /// <summary>
        /// Unwraps another shim before comparing. Two shims over the same raft are equal, and a
        /// shim is also equal to its raw raft.
        /// </summary>
        public override bool Equals(object obj) => this.raft.Equals((obj as RaftRepositoryShim)?.raft ?? obj);
        public override int GetHashCode() => this.raft.GetHashCode();

        /// <summary>
        /// The wrapped raft is disposed only on an explicit dispose, so callers must not go on
        /// using it after disposing the shim.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                this.raft.Dispose();
            }
        }
    }
}
