/*
 * Serializable message carrying provider settings as an XML string plus a target server id, both
 * set once by the constructor.
 */
using System;

namespace Privobex.BuildMaster.Messaging
{
	[Serializable]
	public sealed class TestProviderMessage : Privobex.Messaging.ServiceMessageBase
	{
		public TestProviderMessage(string providerXml, int serverId)
		{
			this.ProviderXml = providerXml;
			this.ServerId = serverId;
		}

		public string ProviderXml { get; private set; }
		public int ServerId { get; private set; }
	}
}
