using System;
using System.Collections.Generic;
using System.Text;
using System.IO;
using Privobex.Installer;
using Privobex.Installer.Subtasks;
using System.Xml.Linq;
using System.Windows;
// using Privobex.Installer.UI; (only the WPF pages, out of the build, use it)
using Privobex.BuildMaster.Setup.Subtasks;
using System.Net;
using System.Security;
using System.Text.RegularExpressions;
using Microsoft.Win32;

namespace Privobex.BuildMaster.Setup
{    
    /// <summary>
    /// Installer arguments for the agent; unset path and port values derive from TargetPath and
    /// AgentType at read time, so changing those two later moves the defaults with them.
    /// </summary>
    public sealed class AgentInstallerOptions : InstallationOptionsBase
    {        
        /// <summary>
        /// Accepts an optional http or https scheme, a host, an optional numeric port and one
        /// trailing slash; anything after that is ignored, so a path part of the URL is dropped.
        /// </summary>
        private static readonly Regex BuildMasterUrlRegex = new Regex(
            @"^(http(?<1>s)?://)?(?<2>[^:/]+)(:(?<3>[0-9]+))?/?", 
            RegexOptions.IgnoreCase | RegexOptions.ExplicitCapture  | RegexOptions.Compiled | RegexOptions.CultureInvariant);

        private string targetPath;
        private string binPath;
        private string extensionsPath;
        private string tempPath;
        private int? port;
        private string password;
        private string securityToken;
        private string clients;
        private string buildMasterUrl;        
        private string buildMasterUser;
        private string buildMasterPassword;
        /// <summary>
        /// Defaults to the self-hosted TCP agent until a page or argument selects IIS.
        /// </summary>
        private AgentType? agentType = BuildMaster.Setup.AgentType.TCP;
        private string userAccount = "LocalSystem";
        private string serviceName = "INEDOBMAGT";

        public AgentInstallerOptions()
        {
            // Puts the agent at the root of the Program Files drive, not under Program Files
            // itself, e.g. "C:\BuildMasterAgent".
            this.targetPath = Path.Combine(
                Path.GetPathRoot(Util.CoalesceStr(Environment.GetFolderPath(Environment.SpecialFolder.ProgramFiles), "/")), // Mono on Linux has no Program Files ("")
                "BuildMasterAgent"
            );
        }        

        [InstallerArgument]
        public AgentType? AgentType
        {
            get { return this.agentType; }
            set { this.SetProperty(ref this.agentType, value); }
        }
        [InstallerArgument]
        public string TargetPath
        {
            get { return this.targetPath; }
            set 
            { 
                // Rejects relative paths because every derived folder (Agent, AgentExtensions,
                // _AGTTMP) is combined under this value.
                if (string.IsNullOrWhiteSpace(value))
                    throw new ArgumentException("Target path is required.");
                if (value.IndexOfAny(Path.GetInvalidPathChars()) >= 0)
                    throw new ArgumentException("Target path contains invalid characters.");
                if (!Path.IsPathRooted(value))
                    throw new ArgumentException("Target path must be an absolute path.");

                this.SetProperty(ref this.targetPath, value);  
            }
        }
        [InstallerArgument]
        public string BinPath
        {
            get 
            {
                // Null or empty falls back to TargetPath\Agent, the folder that receives the
                // copied files and the settings file.
                if (string.IsNullOrEmpty(this.binPath))
                    return Path.Combine(this.TargetPath, "Agent");
                else
                    return this.binPath; 
            }
            set { this.SetProperty(ref this.binPath, value); }
        }
        [InstallerArgument]
        public int Port
        {
            get 
            {
                // With no explicit port, IIS uses 6846 and TCP uses 6468; the value follows any
                // later change of AgentType.
                if (this.port == null)
                {
                    if (this.AgentType == BuildMaster.Setup.AgentType.IIS)
                        return 6846;
                    else
                        return 6468;
                }
                else
                    return this.port.GetValueOrDefault();                
            }
            set 
            {
                this.SetProperty(ref this.port, value);                
            }
        }
        [InstallerArgument]
        public string ExtensionsPath
        {
            get
            {
                if (string.IsNullOrEmpty(this.extensionsPath))
                    return Path.Combine(this.TargetPath, "AgentExtensions");
                else
                    return this.extensionsPath;
            }
            set { this.SetProperty(ref this.extensionsPath, value); }
        }
        [InstallerArgument]
        public string TempPath
        {
            get 
            {
                if (string.IsNullOrEmpty(this.tempPath))
                    return Path.Combine(this.TargetPath, "_AGTTMP");
                else
                    return this.tempPath; 
            }
            set { this.SetProperty(ref this.tempPath, value); }
        }
        [InstallerArgument]
        public string UserAccount
        {
            get { return this.userAccount; }
            set 
            {
                if (string.IsNullOrWhiteSpace(value))
                    throw new ArgumentException("User account is required.");
                this.SetProperty(ref this.userAccount, value); 
            }
        }
        [InstallerArgument(HideFromLog = true)]
        public string Password
        {
            get { return this.password; }
            set { this.SetProperty(ref this.password, value); }
        }
        [InstallerArgument]
        public string SecurityToken
        {
            get { return this.securityToken; }
            set { this.SetProperty(ref this.securityToken, value); }
        }
        [InstallerArgument]
        public string Clients
        {
            get { return this.clients; }
            set { this.SetProperty(ref this.clients, value); }
        }
        [InstallerArgument]
        public string BuildMasterUrl
        {
            get { return this.buildMasterUrl; }
            // Stored in normalized form, so a null or empty value clears registration and a value
            // that fails the pattern throws here rather than during install.
            set { this.SetProperty(ref this.buildMasterUrl, GetBuildMasterUrl(value)); }
        }
        [InstallerArgument]
        public string BuildMasterUser
        {
            get { return this.buildMasterUser; }
            set { this.SetProperty(ref this.buildMasterUser, value); }
        }
        [InstallerArgument(HideFromLog = true)]
        public string BuildMasterPassword
        {
            get { return this.buildMasterPassword; }
            set { this.SetProperty(ref this.buildMasterPassword, value); }
        }
        [InstallerArgument]
        public string ServiceName
        {
            get { return this.serviceName; }
            set { this.SetProperty(ref this.serviceName, value); }
        }

        private static string GetBuildMasterUrl(string url)
        {
            if (string.IsNullOrEmpty(url))
                return null;

            var match = BuildMasterUrlRegex.Match(url);
            if (!match.Success)
                throw new ArgumentException("Invalid BuildMaster URL.");

            return string.Format("http{0}://{1}{2}",
                    match.Groups[1].Success ? "s" : string.Empty,
                    match.Groups[2].Value,
                    match.Groups[3].Success ? ":" + match.Groups[3].Value : string.Empty
            );
        }
    }

    public partial class App : InstallerApplication
    {
        public App()
        {
            this.InitializeComponent();
        }

        [STAThread]
        public static int Main(string[] args)
        {
            // Runs the installer with these options, this application and the install task.
            return InstallerApplication.Run<AgentInstallerOptions, App, InstallAgentTask>(args);
        }
    }

    public sealed class InstallAgentTask : InstallationTask<AgentInstallerOptions>
    {
        private const string SecurityTokenExample =
@"To require a security token, uncomment the element below, providing a unique token of your choice as the value.
  <add key=""Agent.SecurityToken"" value=""""/>";
        private const string ClientsExample =
@"For client IP restriction, uncomment the element below, replacing the value with a semicolon-separated list of permitted IP addresses.
  <add key=""Agent.Clients"" value=""192.168.1.1;127.0.0.1""/>";

        /// <summary>
        /// Order matters: files must be copied before settings are written into BinPath, and
        /// settings must exist before the service starts or the site is configured.
        /// </summary>
        protected override void Install()
        {
            base.LogDebug(string.Format("Installing BuildMaster {0} agent...", this.Options.AgentType));
            // Copies from the folder named after the agent type, so the enum names must match the
            // Agents subfolder names.
            this.RunSubtask(new CopyFilesSubtask
            {
                SourceDirectory = Path.Combine("Agents", this.Options.AgentType.ToString()),
                TargetDirectory = this.Options.BinPath
            });
            
            this.LogDebug(string.Format("Creating {0}...", this.Options.TempPath));
            Directory.CreateDirectory(this.Options.TempPath);
            
            this.LogDebug(string.Format("Creating {0}...", this.Options.ExtensionsPath));
            Directory.CreateDirectory(this.Options.ExtensionsPath);

            this.LogInformation("Writing configuration settings...");
            this.WriteSettings();

            if (this.Options.AgentType == AgentType.IIS)
            {
                this.LogInformation("Configuring IIS...");
                // An IIS failure is only logged, so installation continues with registration and
                // uninstall info; the TCP branch has no such catch and a failure there stops the
                // install.
                try
                {
                    this.RunSubtask(new ConfigureIISSubtask
                    {
                        AppPool = "BuildMasterAgentAppPool",
                        UserName = this.Options.UserAccount,
                        Password = this.Options.Password,
                        SiteName = "BuildMasterAgent",
                        SitePath = this.Options.BinPath,
                        Port = this.Options.Port
                    });
                }
                catch (Exception ex)
                {
                    this.LogWarning("Unable to configure IIS: " + ex.Message);
                    this.LogDebug(ex.ToString());
                }
            }
            else if (this.Options.AgentType == AgentType.TCP)
            {
                this.LogInformation("Installing agent service...");
                this.RunSubtask(
                    new InstallBuildMasterServiceSubtask
                    {
                        FileName = Path.Combine(this.Options.BinPath, "bmtcpagent.exe"),
                        Arguments = string.Format(
                            "Install \"/User={0}\" \"/Password={1}\"",
                            this.Options.UserAccount,
                            InstallBuildMasterServiceSubtask.EscapeArgument(this.Options.Password)
                        )
                    }
                );
                this.LogDebug("Agent service installed.");

                this.LogInformation("Starting agent service...");
                // Starts the service by Options.ServiceName, the same name written to the
                // settings file.
                this.RunSubtask(new StartServiceSubtask { ServiceName = this.Options.ServiceName });
            }
            else
            {
                throw new InvalidOperationException("Invalid agent type.");
            }

            // Registration is skipped entirely when no BuildMaster URL was given.
            if (!string.IsNullOrEmpty(this.Options.BuildMasterUrl))
            {
                this.LogInformation("Registering server with BuildMaster...");

                string url = string.Format(
                    "{0}/_h/register-server?agentType={1}&port={2}&serverName={3}",
                    this.Options.BuildMasterUrl,
                    this.Options.AgentType.ToString().ToLowerInvariant(),
                    this.Options.Port,
                    Uri.EscapeDataString(Environment.MachineName)
                );

                try
                {
                    this.LogDebug("Attempting registration using integrated authentication...");
                    // Integrated authentication is tried first; a null result means the server
                    // redirected to its log-in page.
                    var result = TryIntegratedAuthentication(url);

                    if (result == null)
                    {
                        // Falls back to the given user, or to Admin/Admin when none was given.
                        if (!string.IsNullOrEmpty(this.Options.BuildMasterUser))
                        {
                            this.LogDebug("Attempting registration using specified credentials...");
                            result = TryBasicAuthentication(url, this.Options.BuildMasterUser, this.Options.BuildMasterPassword);
                        }
                        else
                        {
                            this.LogDebug("Attempting registration using default credentials...");
                            result = TryBasicAuthentication(url, "Admin", "Admin");
                        }

                        // Prompts only when a main window exists, so silent runs never block;
                        // cancelling the dialog ends the loop.
#if WPF // the WPF CredentialsDialog is not built here: unattended installs have no window to prompt in
                        while (result == null && App.Current != null && App.Current.MainWindow != null)
                        {
                            var credentials = Agent.UI.CredentialsDialog.PromptForCredentials();
                            if (credentials == null)
                                break;

                            result = TryBasicAuthentication(url, credentials.UserName, credentials.Password);
                        }
#endif

                        if (result == null)
                            throw new InvalidOperationException("Invalid credentials.");

                        // Only a result from basic authentication is logged; an
                        // integrated-authentication result is discarded.
                        this.LogInformation(result);
                    }

                    this.LogDebug("Server registration complete.");
                }
                catch (Exception ex)
                {
                    // Any registration failure, including network errors and rejected credentials,
                    // is logged as a warning and never fails the install.
                    this.LogWarning("Server registration failed: " + ex.Message);
                }
            }

            this.LogDebug("Writing agent uninstall info...");
            this.WriteUninstallInfo();
            this.LogDebug("Uninstall info written.");

            this.LogDebug("Installation complete.");
        }

        /// <summary>
        /// Writes the appSettings fragment; an unset token or client list becomes a commented
        /// example so the setting can be enabled later by hand.
        /// </summary>
        private void WriteSettings()
        {
            var root = new XDocument(
                new XElement(
                    "appSettings",
                    new XElement(
                        "add",
                        new XAttribute("key", "Agent.AgentExtensionsPath"),
                        new XAttribute("value", this.Options.ExtensionsPath)
                    ),
                    new XElement(
                        "add",
                        new XAttribute("key", "Core.BaseWorkingDirectory"),
                        new XAttribute("value", this.Options.TempPath)
                    ),
                    string.IsNullOrEmpty(this.Options.SecurityToken)
                        ? (XNode)new XComment(SecurityTokenExample)
                        : new XElement(
                            "add",
                            new XAttribute("key", "Agent.SecurityToken"),
                            new XAttribute("value", this.Options.SecurityToken)
                        ),
                    string.IsNullOrEmpty(this.Options.Clients)
                        ? (XNode)new XComment(ClientsExample)
                        : new XElement(
                            "add",
                            new XAttribute("key", "Agent.Clients"),
                            new XAttribute("value", this.Options.Clients)
                        )
                )
            );

            string settingsPath;
            // IIS and TCP read separate settings files, and only the TCP service takes its port
            // and service name from here.
            if (this.Options.AgentType == AgentType.IIS)
            {
                settingsPath = Path.Combine(this.Options.BinPath, "Web_appSettings.config");
            }
            else if (this.Options.AgentType == AgentType.TCP)
            {
                settingsPath = Path.Combine(this.Options.BinPath, "app_appSettings.config");
                root.Element("appSettings").Add(
                    new XElement(
                        "add",
                        new XAttribute("key", "Agent.Port"),
                        new XAttribute("value", this.Options.Port.ToString())
                    )
                );
                root.Element("appSettings").Add(
                    new XElement(
                        "add",
                        new XAttribute("key", "Agent.ServiceName"),
                        new XAttribute("value", this.Options.ServiceName)
                    )
                );
            }
            else
            {
                throw new ArgumentException("Invalid agent type.");
            }

            this.LogDebug(string.Format("Writing settings to {0}...", settingsPath));
            root.Save(settingsPath);
            this.LogDebug("Settings written.");
        }
        /// <summary>
        /// Registers the agent in Programs and Features with modify and repair disabled, and
        /// records BinPath for later lookup.
        /// </summary>
        private void WriteUninstallInfo()
        {
            this.RunSubtask(
                new WriteRegistryKeySubtask
                {
                    RegistryHive = RegistryHive.LocalMachine,
                    Subkey = @"SOFTWARE\Microsoft\Windows\CurrentVersion\Uninstall\BuildMasterAgent",
                    Values =
                    {
                        { "NoModify", 1 },
                        { "NoRepair", 1 },
                        { "DisplayName", string.Format("BuildMaster Agent ({0})", this.Options.AgentType) },
                        { "DisplayIcon", Path.Combine(this.Options.BinPath, "bmagentuninstall.exe") },
                        { "HelpLink", "http://vendor.example/support" },
                        { "Publisher", "Example Software Company" },
                        { "DisplayVersion", typeof(InstallAgentTask).Assembly.GetName().Version.ToString() },
                        { "UninstallString", string.Format("\"{0}\" /unincluse", Path.Combine(this.Options.BinPath, "bmagentuninstall.exe")) }
                    }
                }
            );
            this.RunSubtask(
                new WriteRegistryKeySubtask
                {
                    RegistryHive = RegistryHive.LocalMachine,
                    Subkey = @"SOFTWARE\Privobex\BuildMasterAgent",
                    Values = { { "RootPath", this.Options.BinPath } }
                }
            );
        }

        /// <summary>
        /// Sends the current Windows credentials; a redirect whose final path starts with "/log-in"
        /// counts as failed authentication and returns null instead of throwing.
        /// </summary>
        private static string TryIntegratedAuthentication(string url)
        {
            HttpWebRequest request = (HttpWebRequest)WebRequest.Create(url);
            request.UseDefaultCredentials = true;
            request.PreAuthenticate = true;
            using (var response = (HttpWebResponse)request.GetResponse())
            using (var stream = new StreamReader(response.GetResponseStream()))
            {
                // An HTTP error status still throws from GetResponse and is handled by the
                // caller's catch.
                if (response.ResponseUri.AbsolutePath.StartsWith("/log-in", StringComparison.OrdinalIgnoreCase))
                {
                    return null;
                }
                else
                {
                    return stream.ReadToEnd();
                }
            }
        }
        /// <summary>
        /// Builds the Basic header by hand from "user:password" in the system default encoding, so
        /// non-ASCII credentials depend on the machine's code page.
        /// </summary>
        private static string TryBasicAuthentication(string url, string userName, string password)
        {
            HttpWebRequest request = (HttpWebRequest)WebRequest.Create(url);
            request.Headers[HttpRequestHeader.Authorization] = "Basic " + Convert.ToBase64String(Encoding.Default.GetBytes(userName + ":" + password));
            using (var response = (HttpWebResponse)request.GetResponse())
            using (var stream = new StreamReader(response.GetResponseStream()))
            {
                if (response.ResponseUri.AbsolutePath.StartsWith("/log-in", StringComparison.OrdinalIgnoreCase))
                {
                    return null;
                }
                else
                {
                    return stream.ReadToEnd();
                }
            }
        }
    }
}
