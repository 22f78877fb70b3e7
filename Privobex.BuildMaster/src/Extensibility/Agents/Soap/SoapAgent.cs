// Stand-in for the pre-5.1 SOAP agent: its settings only; the older protocol is not rebuilt.
using System.ComponentModel;
using Privobex.Documentation;
using Privobex.Serialization;

namespace Privobex.BuildMaster.Extensibility.Agents.Soap;

/// <summary>
/// The pre-5.1 IIS-hosted agent (SOAP). Only its persisted settings are kept, so that servers
/// registered with it can be listed, edited and converted; the server offers none of its services
/// (the older protocol is not rebuilt), so asking it for one throws NotSupportedException.
/// </summary>
[DisplayName("Legacy Agent (IIS-hosted)")]
[Description("An agent hosted on a remote server's IIS, reached over SOAP.")]
public sealed class SoapAgent : BuildMasterAgent, IHostedAgent
{
    [Persistent]
    public string HostName { get; set; }

    [Persistent]
    public int PortNumber { get; set; }

    public override RichDescription GetDescription() => new($"Legacy SOAP Agent ({this.HostName}:{this.PortNumber})");

    protected override object GetAgentServiceInternal(Type service) => null;

    public IHostedAgentInfo GetHostedAgentInfo(IHostedAgentContext context) => throw new NotSupportedException("The pre-5.1 agent protocols are not available on this server.");
    public void Restart(IHostedAgentContext context) => throw new NotSupportedException("The pre-5.1 agent protocols are not available on this server.");
}
