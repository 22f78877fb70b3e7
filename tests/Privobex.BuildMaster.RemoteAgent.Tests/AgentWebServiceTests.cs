using System.Diagnostics;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Xml.Linq;
using Privobex.BuildMaster.Extensibility.Agents.Soap;
using Privobex.Serialization;
using Xunit;

namespace Privobex.BuildMaster.RemoteAgent.Tests;

/// <summary>
/// Commands posted over SOAP to 002's AgentWebService.asmx, served from a copy of its web root by the
/// integrated web server on 127.0.0.1.
/// </summary>
public sealed class AgentWebServiceTests
{
    private const string Token = "s3cret";
    private static readonly XNamespace Ns = "http://vendor.example/webservices/BuildMaster/agentWebService";
    private static readonly XNamespace Soap = "http://schemas.xmlsoap.org/soap/envelope/";

    [Fact]
    public async Task CommandWithTheRightTokenRunsAndAnswers()
    {
        using var agent = AgentHost.Start(clients: "127.0.0.1");
        var response = await agent.PostAsync(Token, new GetAgentStateCommand());

        Assert.Equal(HttpStatusCode.OK, response.Status);
        var result = XDocument.Parse(response.Body).Descendants(Ns + "Result").Single().Value;
        var state = (AgentState)Persistence.DeserializeFromPersistedObjectXml(Encoding.UTF8.GetString(Convert.FromBase64String(result)));
        Assert.Equal(agent.WorkPath, state.BaseWorkingDirectory);
        Assert.Equal(Path.Combine(agent.Root, "bin"), state.BinPath);
        Assert.False(state.IsLocked);
    }

    [Fact]
    public async Task WrongTokenIsRefused()
    {
        using var agent = AgentHost.Start(clients: "127.0.0.1");
        var response = await agent.PostAsync("wrong", new GetAgentStateCommand());

        Assert.Equal(HttpStatusCode.InternalServerError, response.Status);
        Assert.Contains("UnauthorizedClientException", XDocument.Parse(response.Body).Descendants(Soap + "Fault").Single().ToString());
    }

    [Fact]
    public async Task AddressOutsideTheAllowListIsRefused()
    {
        using var agent = AgentHost.Start(clients: "10.1.2.3");
        var response = await agent.PostAsync(Token, new GetAgentStateCommand());

        Assert.Equal(HttpStatusCode.Forbidden, response.Status);
    }

    private sealed class AgentHost : IDisposable
    {
        private readonly Process process;
        private readonly string url;

        private AgentHost(string root, string workPath, Process process, string url)
        {
            this.Root = root;
            this.WorkPath = workPath;
            this.process = process;
            this.url = url;
        }

        public string Root { get; }
        public string WorkPath { get; }

        public static AgentHost Start(string clients)
        {
            var repo = AppDomain.CurrentDomain.BaseDirectory;
            while (!File.Exists(Path.Combine(repo, "BuildMaster.slnx")))
                repo = Path.GetDirectoryName(repo.TrimEnd(Path.DirectorySeparatorChar));
            var source = Path.Combine(repo, "Privobex.BuildMaster.RemoteAgentWebApplication", "web");

            var temp = Path.Combine(Path.GetTempPath(), "remote-agent-test-" + Guid.NewGuid().ToString("N"));
            var root = Path.Combine(temp, "web");
            foreach (var file in Directory.GetFiles(source, "*", SearchOption.AllDirectories))
            {
                var target = Path.Combine(root, file.Substring(source.Length + 1));
                Directory.CreateDirectory(Path.GetDirectoryName(target));
                File.Copy(file, target);
            }

            var work = Path.Combine(temp, "work");
            var config = XDocument.Load(Path.Combine(root, "web.config"));
            var settings = config.Root.Element("appSettings").Elements("add").ToDictionary(e => (string)e.Attribute("key"));
            settings["Agent.SecurityToken"].SetAttributeValue("value", Token);
            settings["Agent.Clients"].SetAttributeValue("value", clients);
            settings["Agent.AgentExtensionsPath"].SetAttributeValue("value", Path.Combine(work, "Extensions"));
            settings["Core.BaseWorkingDirectory"].SetAttributeValue("value", work);
            config.Save(Path.Combine(root, "web.config"));

            var listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            var port = ((IPEndPoint)listener.LocalEndpoint).Port;
            listener.Stop();

            var url = "http://127.0.0.1:" + port + "/";
            var exe = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Privobex.BuildMaster.IntegratedWebServer.exe");
            var process = Process.Start(new ProcessStartInfo("mono", $"\"{exe}\" --prefixes={url} \"--webAppPath={root}\"")
            {
                UseShellExecute = false,
                RedirectStandardOutput = true,
                RedirectStandardError = true
            });
            process.BeginOutputReadLine();
            process.BeginErrorReadLine();
            return new AgentHost(root, work, process, url);
        }

        public async Task<(HttpStatusCode Status, string Body)> PostAsync(string token, SoapAgentCommand command)
        {
            var envelope = new XDocument(
                new XElement(Soap + "Envelope",
                    new XElement(Soap + "Header",
                        new XElement(Ns + "SecurityTokenSoapHeader", new XElement(Ns + "Value", token))),
                    new XElement(Soap + "Body",
                        new XElement(Ns + "ExecuteAgentCommand",
                            new XElement(Ns + "commandXml", Persistence.SerializeToPersistedObjectXml(command))))));

            using var client = new HttpClient { Timeout = TimeSpan.FromSeconds(60) };
            for (int attempt = 0; ; attempt++)
            {
                var content = new StringContent(envelope.ToString(), Encoding.UTF8, "text/xml");
                content.Headers.Add("SOAPAction", "\"http://vendor.example/webservices/BuildMaster/agentWebService/ExecuteAgentCommand\"");
                try
                {
                    using var response = await client.PostAsync(this.url + "AgentWebService.asmx", content);
                    return (response.StatusCode, await response.Content.ReadAsStringAsync());
                }
                catch (HttpRequestException) when (attempt < 100 && !this.process.HasExited)
                {
                    await Task.Delay(200); // the server is still starting
                }
            }
        }

        public void Dispose()
        {
            if (!this.process.HasExited)
                this.process.Kill();
            this.process.WaitForExit(5000);
            try
            {
                Directory.Delete(Path.GetDirectoryName(this.Root), true);
            }
            catch (IOException)
            {
            }
        }
    }
}
