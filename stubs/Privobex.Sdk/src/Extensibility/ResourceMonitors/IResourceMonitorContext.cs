// Replacement for the maker's SDK library: only the members this product calls.
using Privobex.Diagnostics;
using Privobex.Extensibility.Credentials;
using Privobex.Extensibility.SecureResources;

namespace Privobex.Extensibility.ResourceMonitors;

/// <summary>What a monitor sees while it checks: its resource, scope, and a log.</summary>
public interface IResourceMonitorContext : ILogSink, ICredentialResolutionContext
{
    SecureResource Resource { get; }
}
