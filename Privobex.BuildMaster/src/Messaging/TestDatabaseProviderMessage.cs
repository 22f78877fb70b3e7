/*
 * Defines a serializable message that holds only a provider id, and a serializable status object
 * that records a possible exception plus connect and initialized flags, all fixed at construction.
 */
using System;

namespace Privobex.BuildMaster.Messaging
{
	[Serializable]
	public sealed class TestDatabaseProviderMessage : Privobex.Messaging.ServiceMessageBase
	{
		public TestDatabaseProviderMessage(int providerId)
		{
			this.ProviderId = providerId;
		}

		public int ProviderId { get; private set; }
	}

	[Serializable]
	public sealed class DatabaseProviderStatus
	{
		/// <summary>
		/// The three values are stored independently; nothing here ties Error to either flag.
		/// </summary>
		public DatabaseProviderStatus(Exception error, bool canConnect, bool isInitialized)
		{
			this.Error = error;
			this.CanConnect = canConnect;
			this.IsInitialized = isInitialized;
		}

		public Exception Error { get; private set; }
		public bool CanConnect { get; private set; }
		public bool IsInitialized { get; private set; }
	}
}
