/*
 * Holds a configuration file ID, an instance string, a version number, a server ID, a path, a file
 * name and a user name as a service message whose values are set once in the constructor.
 */
using System;
using Privobex.BuildMaster.Extensibility.Agents;
using Privobex.Messaging;

namespace Privobex.BuildMaster.Messaging
{
    /// <summary>
    /// Marked serializable so the message can pass through binary serialization; the properties are
    /// get-only, so they stay fixed after construction.
    /// </summary>
    [Serializable]
    public sealed class DeployConfigurationFileMessage : ServiceMessageBase
    {
        public DeployConfigurationFileMessage(int configFileId, string instance, int version, int serverId, string path, string fileName, string userName)
        {
            this.ConfigFileId = configFileId;
            this.Instance = instance;
            this.Version = version;
            this.ServerId = serverId;
            this.Path = path;
            this.FileName = fileName;
            this.UserName = userName;
        }

        public int ConfigFileId { get; }
        public string Instance { get; }
        public int Version { get; }
        public int ServerId { get; }
        public string Path { get; }
        public string FileName { get; }
        public string UserName { get; }
    }
}
