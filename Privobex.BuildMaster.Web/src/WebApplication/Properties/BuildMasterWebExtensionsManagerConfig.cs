/*
 * Supplies the extension host with two folder paths: the configured extensions folder and a temp
 * folder under the base working directory.
 */
using System.IO;
using Privobex.BuildMaster.Configuration;
using Privobex.Extensibility;

namespace Privobex.BuildMaster.Web.WebApplication.Properties
{
    internal sealed class BuildMasterWebExtensionsManagerConfig : IExtensionsManagerHost
    {
        public string ExtensionsPath => Privobex.BuildMaster.BuildMasterConfig.Extensions.ExtensionsPath;
        /// <summary>
        /// Evaluated on each read, so it uses the base working directory's current value.
        /// </summary>
        public string ExtensionsTempPath => Path.Combine(CoreConfig.BaseWorkingDirectory, "ExtTemp");
    }
}
