/*
 * Describes the current node: Create gathers host addresses, version, OS name, loaded extensions
 * and a persisted sample of a fixed byte value, and the static Current property hands out that
 * snapshot through a LazyCached holder. AesEncryptedValid checks whether a stored sample still
 * reads back as the same bytes. The node name and the service and web ids are held in static state
 * separate from any instance.
 */
using System;
using System.Linq;
using System.Net;
using System.Threading.Tasks;
using Privobex.BuildMaster.Extensibility;
using Privobex.Extensibility;
using Privobex.Serialization;

namespace Privobex.BuildMaster.ClusterManagement
{
    /// <summary>
    /// Contains configuration for current cluster node.
    /// </summary>
    public sealed class ClusterNodeConfiguration
    {
        /// <summary>
        /// Written into AesEncryptedValue on creation and compared on validation, so a stored value
        /// that deserializes to any other bytes makes AesEncryptedValid false.
        /// </summary>
        private static readonly byte[] magicValue = [0xFE, 0xCE, 0x05, 0x10, 0x00];
        private static readonly Lazy<string> nodeName = new(GetNodeName);
        private static readonly LazyCached<ClusterNodeConfiguration> current = new(Create, TimeSpan.FromHours(1));
        private static readonly ClusterNodeConfigurationState currentService = new();
        private static readonly ClusterNodeConfigurationState currentWeb = new();
        /// <summary>
        /// Per instance, so the check runs at most once, on the first read of AesEncryptedValid,
        /// which should come after the persisted properties are filled in.
        /// </summary>
        private readonly Lazy<bool> aesEncryptedValid;

        public ClusterNodeConfiguration()
        {
            this.aesEncryptedValid = new Lazy<bool>(this.GetAesEncryptedValid);
        }

        public static ClusterNodeConfiguration Current => current.Value;
        public static string NodeName => nodeName.Value;

        [Persistent]
        public string[] IpAddresses { get; set; }
        [Persistent]
        public string DnsHostName { get; set; }
        [Persistent]
        public string ApplicationVersion { get; set; }
        [Persistent]
        public string AesEncryptedValue { get; set; }
        [Persistent]
        public string Platform { get; set; }
        [Persistent]
        public InstalledExtension[] InstalledExtensions { get; set; }

        public bool AesEncryptedValid => this.aesEncryptedValid.Value;

        /// <summary>
        /// Service and web ids each use their own static state object and pass a different code, so
        /// forcing an update of one leaves the other alone.
        /// </summary>
        public static ValueTask<int?> GetOrUpdateServiceId(bool forceUpdate = false) => currentService.GetOrUpdateId("S", forceUpdate);
        public static ValueTask<int?> GetOrUpdateWebId(bool forceUpdate = false) => currentWeb.GetOrUpdateId("W", forceUpdate);

        private static ClusterNodeConfiguration Create()
        {
            // LoadError stays null for a loaded extension; otherwise it holds the first load
            // exception's message, or "unspecified error" when there is none.
            return new ClusterNodeConfiguration
            {
                IpAddresses = Dns.GetHostAddresses(Dns.GetHostName()).Select(i => i.ToString()).ToArray(),
                DnsHostName = Dns.GetHostName(),
                ApplicationVersion = typeof(ClusterNodeConfiguration).Assembly.GetName().Version.ToString(),
                AesEncryptedValue = Persistence.SerializeToPersistedObjectXml(new EncryptedValue { Value = magicValue }),
                Platform = PrivobexLib.GetFriendlyOSNameAsync().GetAwaiter().GetResult(),
                InstalledExtensions = [.. ExtensionsManager.GetExtensions().Select(
                    e => new InstalledExtension
                    {
                        Name = e.Name,
                        Version = e.Version.ToString(),
                        LoadError = e.LoadResult.Loaded ? null : e.LoadResult.LoadExceptions.FirstOrDefault()?.Message ?? "unspecified error"
                    }
                )]
            };
        }
        private static string GetNodeName()
        {
            // The environment variable overrides the machine name, and the result is read only
            // once per process through the Lazy field.
            return Environment.GetEnvironmentVariable("BUILDMASTER_NODE_NAME")
                ?? Environment.MachineName;
        }

        private bool GetAesEncryptedValid()
        {
            if (this.AesEncryptedValue == null)
                return false;

            try
            {
                // Any exception while deserializing or comparing falls to the catch and yields
                // false, so reading AesEncryptedValid does not throw.
                return AH.Equals(magicValue, Persistence.DeserializeFromPersistedObjectXml<EncryptedValue>(this.AesEncryptedValue, false).Value);
            }
            catch
            {
                return false;
            }
        }
    }
}
