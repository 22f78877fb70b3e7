/*
 * Persistable records: a byte value stored in encrypted form, and an installed extension's name,
 * version and optional load error.
 */
using Privobex.Serialization;

namespace Privobex.BuildMaster.ClusterManagement
{
    public sealed class EncryptedValue
    {
        [Persistent(Encrypted = true)]
        public byte[] Value { get; set; }
    }
    public sealed class InstalledExtension
    {
        [Persistent]
        public string Name { get; set; }

        [Persistent]
        public string Version { get; set; }

        [Persistent]
        public string? LoadError { get; set; }
    }
}
