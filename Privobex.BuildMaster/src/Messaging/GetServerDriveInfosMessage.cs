/*
 * A service message whose only serialized member is a server id; the parameterless constructor
 * leaves that id at 0.
 */
using System.IO;
using System.Linq;
using Privobex.Serialization;
using Privobex.ServiceMessaging;

namespace Privobex.BuildMaster.Messaging
{
    public sealed class GetServerDriveInfosMessage : ServiceMessage
    {
        public GetServerDriveInfosMessage()
        {
        }

        public GetServerDriveInfosMessage(int serverId)
        {
            this.ServerId = serverId;
        }

        [SlimSerializable]
        public int ServerId { get; set; }

        /// <summary>
        /// Lists drive root names from DriveInfo.GetDrives on whichever machine runs this,
        /// independent of ServerId.
        /// </summary>
        public static string[] GetDriveNames()
        {
            return DriveInfo.GetDrives()
                .Select(s => s.Name)
                .ToArray();
        }
    }
}
