/*
 * Exposes a monitor model and a log sink as a monitor context: the resource comes from the model,
 * the application ID from its resource info (null if that info is null), there is no environment
 * ID, and log messages are forwarded to the sink.
 */
using Privobex.Diagnostics;
using Privobex.Extensibility.Credentials;
using Privobex.Extensibility.ResourceMonitors;
using Privobex.Extensibility.SecureResources;

namespace Privobex.BuildMaster.Extensibility.ResourceMonitors;

public sealed class BuildMasterResourceMonitorContext(ILogSink log, ResourceMonitorModel model) : IResourceMonitorContext
{
    private readonly ILogSink log = log;

    public ResourceMonitorModel Model { get; } = model;

    SecureResource IResourceMonitorContext.Resource => this.Model.Resource;
    int? ICredentialResolutionContext.EnvironmentId => null;
    int? IResourceResolutionContext.ApplicationId => this.Model.ResourceInfo?.Application_Id;
    void ILogSink.Log(IMessage message) => this.log.Log(message);
}
