// Replacement for the maker's Privobex.Installer library: only the members this product calls.
using System.Reflection;
using Privobex.Diagnostics;
using Privobex.UPack;

namespace Privobex.Installer
{
    /// <summary>
    /// An installer program. Its pages are WPF markup that does not build here, so <see cref="Run"/> installs
    /// unattended, from the arguments.
    /// </summary>
    public abstract class InstallerApplication
    {
        /// <summary>The version of the running installer: that of its application's assembly.</summary>
        public static UniversalPackageVersion InstallerVersion { get; set; } = VersionOf(Assembly.GetEntryAssembly() ?? typeof(InstallerApplication).Assembly);

        /// <summary>The first page the installer's window shows (set by the application's markup).</summary>
        public Uri StartupUri { get; set; }

        /// <summary>Sets the options from "/Name=value" arguments, logs them and runs the task; 0 when it succeeded.</summary>
        public static int Run<TOptions, TApp, TTask>(string[] args)
            where TOptions : InstallationOptionsBase, new()
            where TApp : InstallerApplication
            where TTask : InstallationTask<TOptions>, new()
        {
            InstallerVersion = VersionOf(typeof(TApp).Assembly);
            try
            {
                var options = new TOptions();
                foreach (var arg in args)
                    options.SetArgument(arg);
                InstallationTask.WriteLog(MessageLevel.Information, $"Installer {InstallerVersion}, options:");
                foreach (var p in InstallationOptionsBase.Arguments(typeof(TOptions)))
                    InstallationTask.WriteLog(MessageLevel.Debug, $"  {p.Name} = {(p.GetCustomAttribute<InstallerArgumentAttribute>().HideFromLog ? "(hidden)" : p.GetValue(options))}");

                new TTask { Options = options }.Run();
                InstallationTask.WriteLog(MessageLevel.Information, "Installation complete.");
                return 0;
            }
            catch (Exception ex)
            {
                InstallationTask.WriteLog(MessageLevel.Error, "Installation failed: " + ex.Message);
                InstallationTask.WriteLog(MessageLevel.Debug, ex.ToString());
                return 1;
            }
        }

        private static UniversalPackageVersion VersionOf(Assembly assembly)
        {
            var v = assembly.GetName().Version;
            return new UniversalPackageVersion(v.Major, v.Minor, Math.Max(v.Build, 0));
        }
    }
}
