using System.Reflection;

namespace Privobex.BuildMaster.Extensibility.Agents;

/// <summary>The assemblies a hosted agent has loaded: the product's own and those of its extensions.</summary>
public interface IHostedAgentInfo
{
    IEnumerable<AssemblyName> CoreAssemblies { get; }
    IEnumerable<AssemblyName> ExtensionAssemblies { get; }
}
