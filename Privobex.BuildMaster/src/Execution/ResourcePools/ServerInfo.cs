/*
 * Lightweight identity for a server row that keeps only its Id and Name. Equality, hash code and
 * ordering all use Id alone, so instances built from separate database reads match as keys in the
 * pools' SortedList, and Name plays no part.
 */
using Privobex.BuildMaster.Data.Tables;

namespace Privobex.BuildMaster.Execution.ResourcePools
{
    using Servers = Privobex.BuildMaster.Data.Tables.Servers; // the product namespace Servers hides the type
    public sealed class ServerInfo : IEquatable<ServerInfo>, IComparable<ServerInfo>
    {
        public ServerInfo(Servers server)
        {
            if (server == null)
                throw new ArgumentNullException(nameof(server));

            this.Id = server.Server_Id;
            this.Name = server.Server_Name;
        }

        public int Id { get; }
        public string Name { get; }

        public bool Equals(ServerInfo other) => this.Id == other?.Id;
        public override bool Equals(object obj) => this.Equals(obj as ServerInfo);
        public override int GetHashCode() => this.Id;
        /// <summary>
        /// A null other compares as Id 0, so Id 5 sorts after null and Id 0 ties with it.
        /// </summary>
        public int CompareTo(ServerInfo other) => this.Id.CompareTo(other?.Id ?? 0);
    }
}
