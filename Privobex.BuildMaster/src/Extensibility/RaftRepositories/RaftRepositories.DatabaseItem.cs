/*
 * Wraps a raft item version loaded from the database as a read-only RaftItem2 held in memory. Each
 * constructor copies metadata from a database row: modification time, user, version number, item
 * id and application id. It also keeps a reference to the row's content byte array. Size, version
 * text and every read method are then served from that array, so no read goes back to the
 * database.
 */
using System;
using System.IO;
using System.Text;
using Privobex.BuildMaster.Data.Tables;
using Privobex.Extensibility.RaftRepositories;
using Privobex.Web;

#nullable enable

namespace Privobex.BuildMaster.Extensibility.RaftRepositories
{
    public sealed class DatabaseRaftItem2 : RaftItem2
    {
        private readonly byte[] content;
        private readonly int versionNumber;

        /// <summary>
        /// Builds from an extended item row, which carries the type, name and application along
        /// with the version data.
        /// </summary>
        public DatabaseRaftItem2(RaftItems_Extended item)
            : base((RaftItemType)item.RaftItemType_Code, item.RaftItem_Name)
        {
            this.LastWriteTime = item.ModifiedOn_Date;
            this.ModifiedByUser = item.ModifiedBy_User_Name;
            this.versionNumber = item.RaftItemVersion_Number;
            this.content = item.Content_Bytes;
            this.RaftItemId = item.RaftItem_Id;
            this.ApplicationId = (ApplicationId)item.Application_Id;
        }
        /// <summary>
        /// Builds from a bare version row, so the type, name and application id come from the
        /// caller. A null applicationId is cast to ApplicationId as it is.
        /// </summary>
        public DatabaseRaftItem2(RaftItemType type, string name, RaftItemVersions version, int? applicationId)
            : base(type, name)
        {
            this.LastWriteTime = version.ModifiedOn_Date;
            this.ModifiedByUser = version.ModifiedBy_User_Name;
            this.versionNumber = version.RaftItemVersion_Number;
            this.content = version.Content_Bytes;
            this.RaftItemId = version.RaftItem_Id;
            this.ApplicationId = (ApplicationId)applicationId;
        }

        public override DateTimeOffset LastWriteTime { get; }
        public override string? ModifiedByUser { get; }
        public override long? ItemSize => this.content.Length;
        public override string? ItemVersion => this.versionNumber.ToString();
        public int RaftItemId { get; }
        public ApplicationId ApplicationId { get; }

        /// <summary>
        /// Each call gives a new non-writable stream over the same array, so readers work
        /// independently and cannot alter the content through the stream.
        /// </summary>
        public override Stream OpenRead() => new MemoryStream(this.content, writable: false);
        /// <summary>
        /// The content is decoded with PrivobexLib.UTF8Encoding, the same encoding ReadAllText
        /// uses, so both readers give the same text.
        /// </summary>
        public override TextReader OpenTextReader() => new StreamReader(this.OpenRead(), PrivobexLib.UTF8Encoding);
        /// <summary>
        /// Returns the stored array itself, not a copy.
        /// </summary>
        public override byte[] ReadAllBytes() => this.content;
        public override string ReadAllText() => PrivobexLib.UTF8Encoding.GetString(this.content);
    }
}
