/*
 * Gives the extensions manager host its two folders: the agent's configured extensions path, and
 * an "ExtTemp" folder under the core base working directory.
 */
using System.Web;
using Privobex.BuildMaster.Configuration;
using Privobex.BuildMaster.Web.RemoteAgentWebApplication.Properties;
using Privobex.Extensibility;
namespace Privobex.BuildMaster.Web.RemoteAgentWebApplication.Properties
{
    internal sealed class BuildMasterWebAgentExtensionsManagerConfig : IExtensionsManagerHost
    {
        public string ExtensionsPath
        {
            get { return AgentConfig.AgentExtensionsPath; }
        }
        public string ExtensionsTempPath
        {
            // This is recomputed on every get, so it follows any later change to
            // BaseWorkingDirectory.
            get { return System.IO.Path.Combine(Privobex.BuildMaster.Configuration.CoreConfig.BaseWorkingDirectory, "ExtTemp"); }
        }
    }
}
