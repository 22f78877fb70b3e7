/*
 * Reads agent settings from the application's appSettings, using scope, a dot and the calling
 * property's name as the key, so SecurityToken reads "Agent.SecurityToken" and
 * BaseWorkingDirectory reads "Core.BaseWorkingDirectory".
 */
using System.Configuration;
using System.Runtime.CompilerServices;

namespace Privobex.BuildMaster.Web.RemoteAgentWebApplication
{
    internal static class AgentConfig
    {
        public static string AgentExtensionsPath
        {
            get { return Read(); }
        }
        public static string Clients
        {
            get { return Read(); }
        }
        public static string SecurityToken
        {
            get { return Read(); }
        }
        public static string BaseWorkingDirectory
        {
            get { return Read("Core"); }
        }

        /// <summary>
        /// The key comes from CallerMemberName, so renaming a property changes which setting it
        /// reads; a missing setting yields null.
        /// </summary>
        private static string Read(string scope = "Agent", [CallerMemberName] string key = null)
        {
            return ConfigurationManager.AppSettings[scope + "." + key];
        }
    }
}
