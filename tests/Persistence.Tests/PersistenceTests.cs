using System.Xml.Linq;
using Privobex.BuildMaster.ClusterManagement;
using Privobex.BuildMaster.Messaging;
using Privobex.BuildMaster.SetupTemplates.Settings;
using Privobex.Diagnostics;
using Privobex.Serialization;
using Xunit;

namespace Persistence.Tests;

// Encryption mode is process-wide, so the tests that set it run one at a time.
[Collection("Persistence")]
public class PersistenceTests
{
    [Fact]
    public void InstalledExtensionReadsBackAsWritten()
    {
        var written = new InstalledExtension { Name = "Git", Version = "3.1.0", LoadError = null };

        var xml = Privobex.Serialization.Persistence.SerializeToPersistedObjectXml(written);
        var read = Privobex.Serialization.Persistence.DeserializeFromPersistedObjectXml<InstalledExtension>(xml);

        Assert.Equal("Privobex.BuildMaster.ClusterManagement.InstalledExtension", XElement.Parse(xml).Name.LocalName);
        Assert.Equal(("Git", "3.1.0", (string)null), (read.Name, read.Version, read.LoadError));
    }

    [Fact]
    public void SettingReadsBackWithTheBaseClassProperties()
    {
        var xml = Privobex.Serialization.Persistence.SerializeToPersistedObjectXml(
            new VariableSetting { SettingName = "Env", SettingPurpose = "target", Optional = true, VariableName = "TargetEnv", InitialValue = "a<b&c" });

        var read = Assert.IsType<VariableSetting>(Privobex.Serialization.Persistence.DeserializeFromPersistedObjectXml(xml));

        Assert.Equal(("Env", "target", true, "TargetEnv", "a<b&c"), (read.SettingName, read.SettingPurpose, read.Optional, read.VariableName, read.InitialValue));
    }

    [Fact]
    public void EncryptedValueIsStoredEncryptedAndOnlyTheSameKeyReadsItBack()
    {
        byte[] magic = [1, 2, 3, 4, 5, 6, 7, 8];
        try
        {
            Privobex.Serialization.Persistence.SetEncryptionMode(PersistenceEncryptionMode.Rijndael, Enumerable.Range(1, 16).Select(i => (byte)i).ToArray());
            var xml = Privobex.Serialization.Persistence.SerializeToPersistedObjectXml(new EncryptedValue { Value = magic });

            Assert.DoesNotContain(Convert.ToBase64String(magic), xml);
            Assert.Equal(magic, Privobex.Serialization.Persistence.DeserializeFromPersistedObjectXml<EncryptedValue>(xml, false).Value);

            Privobex.Serialization.Persistence.SetEncryptionMode(PersistenceEncryptionMode.Rijndael, Enumerable.Range(2, 16).Select(i => (byte)i).ToArray());
            // Another key reads garbage: now and then it passes the padding check and then fails to parse.
            byte[] other = null;
            Record.Exception(() => other = Privobex.Serialization.Persistence.DeserializeFromPersistedObjectXml<EncryptedValue>(xml, false).Value);
            Assert.NotEqual(magic, other);
        }
        finally
        {
            Privobex.Serialization.Persistence.SetEncryptionMode(PersistenceEncryptionMode.None, null);
        }
    }

    [Fact]
    public void XmlOfAnUnknownTypeIsNotRead()
    {
        Assert.False(Privobex.Serialization.Persistence.TryDeserializeFromPersistedObjectXml("<No.Such.Type Assembly=\"Nowhere\"><Properties /></No.Such.Type>", out InstalledExtension _));
    }

    [Fact]
    public void ServiceMessageCrossesTheQueueAsBytes()
    {
        var sent = new GetServerFileSystemInfosMessage(7, true, "/var/lib/app");
        var received = Assert.IsType<GetServerFileSystemInfosMessage>(SlimBinaryFormatter.DeserializeFromByteArray(SlimBinaryFormatter.SerializeToByteArray(sent)));
        Assert.Equal((7, true, "/var/lib/app"), (received.ServerId, received.IncluseFiles, received.Path));

        var log = Assert.IsType<ServiceLogMessage>(SlimBinaryFormatter.DeserializeFromByteArray(SlimBinaryFormatter.SerializeToByteArray(new ServiceLogMessage(MessageLevel.Warning, "disk low"))));
        Assert.Equal((MessageLevel.Warning, "disk low"), (log.Level, log.Message));
    }
}
