/*
 * Hands out one lazily built internal ServiceMessenger, reused on every call, and the messenger
 * encryption key kept in configuration.
 */
using System;
using Privobex.BuildMaster.Data;
using Privobex.ServiceMessaging;

namespace Privobex.BuildMaster.Messaging
{
    public static class MessengerConfig
    {
        private static readonly Lazy<ServiceMessenger> internalServer = new(ServiceMessenger.CreateInternalServer);

        public static ServiceMessenger GetInternalServer() => internalServer.Value;

        public static EncryptionKey GetKey()
        {
            // A key is generated on every call but stored only when the setting is absent;
            // otherwise the stored key is parsed.
            var key = EncryptionKey.Generate();
            return EncryptionKey.Parse(DB.Configuration_GetOrAddValue("Service.MessengerEncryptionKey", key.ToString()));
        }
    }
}
