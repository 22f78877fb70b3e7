/*
 * Serializable message carrying a stream id and its own copy of one slice of bytes, taken from an
 * ArraySegment at construction.
 */
using System;
using System.Linq;

namespace Privobex.BuildMaster.Messaging
{
	[Serializable]
	public sealed class WriteStreamDataMessage : Privobex.Messaging.ServiceMessageBase
	{
		public WriteStreamDataMessage(Guid id, ArraySegment<byte> data)
		{
			this.Id = id;
			// Copies only Count bytes starting at Offset, so offset 4 and count 3 give a 3-byte
			// array; a default segment or an empty slice leaves Data null rather than an empty
			// array.
			if (data.Array != null && data.Count > 0)
			{
				this.Data = new byte[data.Count];
				Array.Copy(data.Array, data.Offset, this.Data, 0, data.Count);
			}
			else
			{
				this.Data = null;
			}
		}

		public Guid Id { get; private set; }
		public byte[] Data { get; private set; }
	}
}
