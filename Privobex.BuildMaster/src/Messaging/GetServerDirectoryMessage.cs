/*
 * Serializable message pairing a request id and a server id with a GetDirectoryEntryCommand, all
 * fixed by the constructor and exposed through read-only properties.
 */
using System;
using Privobex.BuildMaster.Files;

namespace Privobex.BuildMaster.Messaging
{
	[Serializable]
	public sealed class GetServerDirectoryMessage : Privobex.Messaging.ServiceMessageBase
	{
		public GetServerDirectoryMessage(Guid id, int serverId, GetDirectoryEntryCommand command)
		{
			this.Id = id;
			this.ServerId = serverId;
			this.Command = command;
		}

		public Guid Id { get; private set; }
		public int ServerId { get; private set; }
		public GetDirectoryEntryCommand Command { get; private set; }
	}
}
