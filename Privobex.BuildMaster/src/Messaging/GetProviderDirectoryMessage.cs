/*
 * Serializable message carrying a request id, a provider id, an optional (nullable) server id and
 * a path, all set once by the constructor and read-only afterward.
 */
using System;

namespace Privobex.BuildMaster.Messaging
{
	[Serializable]
	public sealed class GetProviderDirectoryMessage : Privobex.Messaging.ServiceMessageBase
	{
		public GetProviderDirectoryMessage(Guid id, int providerId, int? serverId, string path)
		{
			this.Id = id;
			this.ProviderId = providerId;
			this.ServerId = serverId;
			this.Path = path;
		}

		public Guid Id { get; private set; }
		public int ProviderId { get; private set; }
		public int? ServerId { get; private set; }
		public string Path { get; private set; }
	}
}
