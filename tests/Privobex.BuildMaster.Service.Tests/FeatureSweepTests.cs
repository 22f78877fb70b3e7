using System.Net;
using System.Net.Sockets;
using System.Text;
using Privobex.BuildMaster.Data;
using Privobex.BuildMaster.Data.TableTypes;
using Privobex.BuildMaster.Events;
using Privobex.BuildMaster.Extensibility.EventListeners;
using Privobex.BuildMaster.Windows.ServiceApplication;
using Privobex.Data;
using Privobex.Serialization;
using Xunit;

namespace Privobex.BuildMaster.Service.Tests;

/// <summary>E-mail event listeners told by the service's event listener dispatcher, mailing an SMTP sink on 127.0.0.1.</summary>
public sealed class FeatureSweepTests
{
    /// <summary>The release deployed listener writes its mail from its templates (embedded next to its type).</summary>
    [Fact]
    public async Task ReleaseDeployedListenerMailsFromItsTemplates()
    {
        var appId = DB.Applications_CreateApplication("sweep-" + Guid.NewGuid().ToString("N").Substring(0, 10));
        DB.Releases_CreateOrUpdateRelease(appId, "4.2", null, null);
        var buildId = DB.Builds_CreateBuild<DeploymentVariableEntry>(appId, DB.Releases_GetReleaseSlim(appId, "4.2").Release_Id, null, [], null, null, null);
        DB.Builds_PromoteBuild(buildId, "deployed", YNIndicator.No, "Production");
        var listener = new ReleaseDeployedEventListener { EmailAddresses = ["ops@test.local"] };
        DB.EventListeners_CreateOrUpdateEventListener("Release deployed", Persistence.SerializeToPersistedObjectXml(listener), "Admin", YNIndicator.Yes, string.Join(",", listener.GetEventTypes()), appId.ToString(), "", "", "|||");
        var smtp = new TcpListener(IPAddress.Loopback, 0);
        smtp.Start();
        BuildMasterConfig.Smtp.Host = "127.0.0.1";
        BuildMasterConfig.Smtp.Port = ((IPEndPoint)smtp.LocalEndpoint).Port;
        BuildMasterConfig.Smtp.FromAddress = "buildmaster@test.local";
        var received = ReceiveOneAsync(smtp);

        DB.Events_RaiseEvent(ReleaseDeployedEvent.EventCode, appId, "4.2");
        await new EventListenerDispatcher(TimeSpan.FromSeconds(1)).RunAsync(CancellationToken.None);

        Assert.True(received.Wait(TimeSpan.FromSeconds(10)), "no mail was sent");
        smtp.Stop();
        Assert.Contains("release 4.2 has been deployed to Production", received.Result);
    }

    private static async Task<string> ReceiveOneAsync(TcpListener smtp)
    {
        using var client = await smtp.AcceptTcpClientAsync();
        using var stream = client.GetStream();
        var reader = new StreamReader(stream, Encoding.ASCII);
        var writer = new StreamWriter(stream, Encoding.ASCII) { NewLine = "\r\n", AutoFlush = true };
        var text = new StringBuilder();
        writer.WriteLine("220 test");
        string line;
        while ((line = await reader.ReadLineAsync()) != null && !line.StartsWith("DATA", StringComparison.OrdinalIgnoreCase))
            writer.WriteLine("250 ok");
        writer.WriteLine("354 go on");
        while ((line = await reader.ReadLineAsync()) != null && line != ".")
            text.AppendLine(line);
        writer.WriteLine("250 ok");
        return text.ToString();
    }
}
