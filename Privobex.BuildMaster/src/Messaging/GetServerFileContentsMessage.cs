/*
 * A service message naming a server by id and a path on it, both marked for slim serialization;
 * the parameterless constructor leaves them at 0 and null.
 */
using Privobex.Serialization;
using Privobex.ServiceMessaging;

namespace Privobex.BuildMaster.Messaging
{
    public sealed class GetServerFileContentsMessage : ServiceMessage
    {
        public GetServerFileContentsMessage()
        {
        }

        public GetServerFileContentsMessage(int serverId, string path)
        {
            this.ServerId = serverId;
            this.Path = path;
        }

        [SlimSerializable]
        public int ServerId { get; set; }

        [SlimSerializable]
        public string Path { get; set; }
    }
}
