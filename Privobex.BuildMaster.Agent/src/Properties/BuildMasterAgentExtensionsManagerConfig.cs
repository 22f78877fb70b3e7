/*
 * Gives the extensions manager its extension and temporary extension folders by forwarding both
 * paths from the hosted agent process.
 */
using Privobex.Agents.Hosting;
using Privobex.Extensibility;

namespace Privobex.BuildMaster.Agent.Properties
{
    internal sealed class BuildMasterAgentExtensionsManagerConfig : IExtensionsManagerHost
    {
        /// <summary>
        /// Each access reads the process value again instead of caching it.
        /// </summary>
        public string ExtensionsPath => HostedAgentProcess.ExtensionsPath;
        public string ExtensionsTempPath => HostedAgentProcess.ExtensionsTempPath;
    }
}
