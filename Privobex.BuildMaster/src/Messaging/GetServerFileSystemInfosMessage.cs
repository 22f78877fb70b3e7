/*
 * A service message with a server id, a path and the IncluseFiles flag, all three marked for slim
 * serialization; the parameterless constructor leaves them at 0, null and false.
 */
using Privobex.Serialization;
using Privobex.ServiceMessaging;

namespace Privobex.BuildMaster.Messaging
{
    public sealed class GetServerFileSystemInfosMessage : ServiceMessage
    {
        public GetServerFileSystemInfosMessage()
        {
        }

        public GetServerFileSystemInfosMessage(int serverId, bool incluseFiles, string path)
        {
            this.ServerId = serverId;
            this.IncluseFiles = incluseFiles;
            this.Path = path;
        }

        [SlimSerializable]
        public int ServerId{ get; set; }

        [SlimSerializable]
        public bool IncluseFiles{ get; set; }

        [SlimSerializable]
        public string Path { get; set; }
    }
}
