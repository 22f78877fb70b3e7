/*
 * Installs or upgrades a web application, its Windows service and its SQL Server database, with
 * every setting taken from the task's Options. Install runs a fixed sequence: optional SQL
 * Express, a license key request over HTTP unless a key was supplied, file copies, database
 * creation and schema update, and database role grants for the web and service accounts. It then
 * writes configuration rows and the shared config file, creates folders, and sets up IIS, the
 * services, start menu shortcuts and the uninstall registry key. Upgrade stops what is running,
 * can back up the database, removes the old folders and registry keys, updates the schema, copies
 * files again and restarts everything. Both paths share the private helpers below, which either
 * run subtasks through RunSubtask or open their own SqlConnection from Options.ConnectionString.
 */
using System;
using System.Data.SqlClient;
using System.IO;
using System.Linq;
using System.Net;
using System.Reflection;
using Privobex.BuildMaster.Setup.Subtasks;
using Privobex.Installer;
using Privobex.Installer.Configuration;
using Privobex.Installer.Subtasks;
using Privobex.UPack;
using Microsoft.Win32;

namespace Privobex.BuildMaster.Setup
{
    /// <summary>
    /// Represents the installation task for installing BuildMaster.
    /// </summary>
    public sealed class InstallBuildMasterTask : InstallationTask<BuildMasterInstallerOptions>
    {
        /// <summary>
        /// Steps run strictly in order, and an exception from any step that is not wrapped in
        /// try/catch ends the method, leaving the earlier steps in place. Only the IIS setup and
        /// the service-control grant reduce failures to warnings. CheckCreateDB must come before
        /// the schema tool and before every later SqlConnection, because opening a connection whose
        /// Initial Catalog names a missing database fails.
        /// </summary>
        protected override void Install()
        {
            // This subtask runs before any step touches the database.
            if (this.Options.InstallSqlExpress)
            {
                this.RunSubtask(
                    new DownloadAndInstallSqlExpressSubtask
                    {
                        InstanceName = "Privobex"
                    }
                );
            }

            // The key starts as the value the user supplied. It is replaced only when the edition
            // asks for a key to be requested, and it ends up in the Licensing.Key configuration
            // row further down.
            string licenseKey = this.Options.LicenseKey;
            if (this.Options.Edition != BuildMasterEdition.LicenseKey)
            {
                this.LogInformation($"Requesting {this.Options.Edition} license key...");

                // The request uses a 30-second timeout. GetResponse throws a WebException on a
                // timeout or an error status, and nothing here catches it, so the installation
                // stops before any files are copied.
                var request = (HttpWebRequest)WebRequest.Create("https://vendor.example/bm/request-key");
                request.Method = "POST";
                request.AllowAutoRedirect = true;
                request.ContentType = "application/x-www-form-urlencoded";
                request.Timeout = 30000 /* ms */;
                using (var stream = new StreamWriter(request.GetRequestStream()))
                {
                    // Email, name and installer version are URL-escaped, and a null email or name
                    // is sent as an empty field. trial is "y" only for the Trial edition. Example:
                    // full name "Ann Lee" with no email gives
                    // "email=&fullName=Ann%20Lee&trial=y&version=..." for a trial.
                    stream.Write(
                        "email={0}&fullName={1}&trial={2}&version={3}",
                        Uri.EscapeDataString(this.Options.EmailAddress??string.Empty),
                        Uri.EscapeDataString(this.Options.FullName ?? string.Empty),
                        this.Options.Edition == BuildMasterEdition.Trial ? "y" : "n",
                        Uri.EscapeDataString(InstallerApplication.InstallerVersion.ToString())
                    );
                    // The form body must be fully written, and the request stream closed when the
                    // writer is disposed, before GetResponse sends the request.
                    stream.Flush();
                }
                // The whole response body, trimmed of surrounding whitespace and line breaks, is
                // taken as the license key with no further check.
                using (var response = (HttpWebResponse)request.GetResponse())
                using (var stream = new StreamReader(response.GetResponseStream()))
                    licenseKey = stream.ReadToEnd().Trim();

                this.LogDebug("Received license key.");
            }

            this.LogDebug("Installing BuildMaster...");
            // Null is passed because there is no previous version on a fresh install.
            this.InstallFiles(null);

            this.LogInformation("Checking for database and creating if necessary...");
            this.CheckCreateDB();

            this.LogInformation("Updating database schema...");
            // The schema tool depends on the installer's own version. Below 6.2.0, dbupdater.exe
            // applies Scripts.gz; from 6.2.0, inedosql.exe applies SqlScripts.zip. Example:
            // installer 6.1.9 uses dbupdater and 6.2.0 uses inedosql. WorkingDirectory is set to
            // the SqlScripts folder so the relative archive name resolves. Upgrade repeats the
            // same choice, so both places change together.
            if (InstallerApplication.InstallerVersion < new UniversalPackageVersion(6, 2, 0))
            {
                this.RunSubtask(
                    new RunProcessSubtask
                    {
                        FileName = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "SqlScripts", "dbupdater.exe"),
                        Arguments = $"update Scripts.gz \"{this.Options.ConnectionString}\"",
                        WorkingDirectory = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "SqlScripts")
                    }
                );
            }
            else
            {
                this.RunSubtask(
                    new RunProcessSubtask
                    {
                        FileName = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "SqlScripts", "inedosql.exe"),
                        Arguments = $"update SqlScripts.zip --connection-string=\"{this.Options.ConnectionString}\"",
                        WorkingDirectory = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "SqlScripts")
                    }
                );
            }

            // The web app account always gets a database user and the role.
            this.LogInformation("Adding BuildMaster User Role to " + this.Options.WebAppUserAccount + "...");
            this.AddUserRole(this.Options.ConnectionString, this.Options.WebAppUserAccount);

            // The service account is handled only when it differs from the web account, ignoring
            // case, so the same principal is not processed twice.
            if (!string.Equals(this.Options.WebAppUserAccount, this.Options.ServiceUserAccount, StringComparison.OrdinalIgnoreCase))
            {
                this.LogInformation("Adding BuildMaster User Role to " + this.Options.ServiceUserAccount + "...");
                this.AddUserRole(this.Options.ConnectionString, this.Options.ServiceUserAccount);
            }

            this.LogDebug("Writing DB config values...");
            // All rows share one connection because CONTEXT_INFO set by SetUserContext lives only
            // in that session; a separate connection would not carry it.
            using (var connection = new SqlConnection(this.Options.ConnectionString))
            {
                connection.Open();
                this.SetUserContext(connection);
                this.SetConfigValue(connection, "Licensing.Key", licenseKey);
                this.SetConfigValue(connection, "Extensions.ExtensionsPath", this.Options.ExtensionsPath);
                this.SetConfigValue(connection, "Artifacts.BasePath", this.Options.ArtifactsPath);
                this.SetConfigValue(connection, "System.BaseUrl", "http://" + Environment.MachineName + (this.Options.Port == 80 ? string.Empty : ":" + this.Options.Port));
                this.SetConfigValue(connection, "System.ServiceTempPath", this.Options.ServiceTempPath);
                this.SetConfigValue(connection, "System.WebTempPath", this.Options.WebTempPath);
            }

            this.WriteSharedConfigFile();

            this.LogInformation("Creating directories...");
            this.LogDebug("Creating service temp path at " + this.Options.ServiceTempPath + "...");
            // Directory.CreateDirectory does nothing for a folder that already exists and creates
            // any missing parent folders, so these calls also succeed when a reinstall reuses
            // existing paths.
            Directory.CreateDirectory(this.Options.ServiceTempPath);
            this.LogDebug("Creating web temp path at " + this.Options.WebTempPath + "...");
            Directory.CreateDirectory(this.Options.WebTempPath);
            this.LogDebug("Creating artifacts path at " + this.Options.ArtifactsPath + "...");
            Directory.CreateDirectory(this.Options.ArtifactsPath);
            this.LogDebug("Creating extensions path at " + this.Options.ExtensionsPath + "...");
            Directory.CreateDirectory(this.Options.ExtensionsPath);

            // A failure to configure IIS is logged as a warning, so the service installation below
            // still runs.
            if (this.Options.ConfigureIIS)
            {
                this.LogInformation("Configuring IIS...");
                try
                {
                    this.RunSubtask(
                        new ConfigureIISSubtask
                        {
                            AppPool = "BuildMasterAppPool",
                            UserName = this.Options.WebAppUserAccount,
                            Password = this.Options.WebAppUserAccountPassword,
                            SiteName = "BuildMaster",
                            SitePath = this.Options.WebAppPath,
                            Port = this.Options.Port
                        }
                    );
                }
                catch (Exception ex)
                {
                    this.LogWarning("Unable to configure IIS: " + ex.Message);
                    this.LogDebug(ex.ToString());
                }
            }

            this.LogInformation("Installing the BuildMaster service...");
            // Any service already registered under this name is removed first, so the install
            // below does not collide with a registration left by an earlier installation.
            this.RunSubtask(
                new DeleteServiceSubtask
                {
                    ServiceName = "INEDOBMSVC"
                }
            );

            // The password is passed through EscapeArgument before it is quoted, and LogArguments
            // is turned off because these arguments contain the account password.
            this.RunSubtask(
                new InstallBuildMasterServiceSubtask
                {
                    FileName = Path.Combine(this.Options.ServicePath, "bmservice.exe"),
                    Arguments = $"Install /User=\"{this.Options.ServiceUserAccount}\" /Password=\"{InstallBuildMasterServiceSubtask.EscapeArgument(this.Options.ServiceUserAccountPassword)}\"",
                    LogArguments = false
                }
            );

            this.LogInformation("Starting the BuildMaster service...");
            this.RunSubtask(
                new StartServiceSubtask
                {
                    ServiceName = "INEDOBMSVC"
                }
            );

            // The integrated web server is a second service. It is installed from the same
            // bmservice.exe with the InstallWeb verb under the web app account, using the same
            // delete, install and start sequence as the main service.
            if (this.Options.UseIntegratedWebServer)
            {
                this.LogInformation("Installing the Integrated Web Server service...");
                this.RunSubtask(
                    new DeleteServiceSubtask
                    {
                        ServiceName = "INEDOBMWEBSRV"
                    }
                );

                this.RunSubtask(
                    new InstallBuildMasterServiceSubtask
                    {
                        FileName = Path.Combine(this.Options.ServicePath, "bmservice.exe"),
                        Arguments = $"InstallWeb /User=\"{this.Options.WebAppUserAccount}\" /Password=\"{InstallBuildMasterServiceSubtask.EscapeArgument(this.Options.WebAppUserAccountPassword)}\"",
                        LogArguments = false
                    }
                );

                this.LogInformation("Starting the Integrated Web Server...");
                this.RunSubtask(
                    new StartServiceSubtask
                    {
                        ServiceName = "INEDOBMWEBSRV"
                    }
                );
            }

            // Lets the web app account control the services through the AllowServiceControl verb.
            // Any exception from this step, of any type, becomes a warning.
            try
            {
                this.LogInformation($"Enabling service control privileges for {this.Options.WebAppUserAccount}...");
                this.RunSubtask(
                    new RunProcessSubtask
                    {
                        FileName = Path.Combine(this.Options.ServicePath, "bmservice.exe"),
                        Arguments = $"AllowServiceControl /User=\"{this.Options.WebAppUserAccount}\""
                    }
                );
            }
            catch
            {
                this.LogWarning($"Unable to grant service control to {this.Options.WebAppUserAccount}.");
            }

            // Shortcuts and the uninstall entry are written only after the services have been set
            // up.
            this.WriteStartMenuItems();

            this.WriteUninstallInfo();
        }

        /// <summary>
        /// The services are stopped first so their files are not in use when the folders are
        /// deleted and copied again. When oldVersion is below 4.0, the exception is thrown after
        /// the services have stopped and any backup has been taken, but before anything is deleted.
        /// </summary>
        protected override void Upgrade(UniversalPackageVersion oldVersion)
        {
            this.LogInformation("Stopping BuildMaster service...");
            this.RunSubtask(
                new StopServiceSubtask
                {
                    ServiceName = "INEDOBMSVC"
                }
            );

            // This mirrors the choice at the end of Upgrade. With the integrated web server, its
            // service is stopped; otherwise the IIS app pool is stopped, and a failure there only
            // produces a warning.
            if (this.Options.UseIntegratedWebServer)
            {
                this.RunSubtask(
                    new StopServiceSubtask
                    {
                        ServiceName = "INEDOBMWEBSRV"
                    }
                );
            }
            else
            {
                try
                {
                    this.RunSubtask(
                        new StopIISAppPoolSubtask
                        {
                            AppPool = "BuildMasterAppPool"
                        }
                    );
                }
                catch (Exception ex)
                {
                    this.LogWarning("Unable to stop IIS application pool: " + ex.Message);
                    this.LogDebug(ex.ToString());
                }
            }

            // The backup is taken before any files are deleted or the schema is changed.
            if (this.Options.BackupDatabase)
                this.BackupDatabase();

            this.LogInformation("Removing previous version...");
            // Example: an installed version of 3.9.5 throws here, while 4.0.0 continues.
            if (oldVersion < new UniversalPackageVersion(4, 0, 0))
                throw new InvalidOperationException("Upgrade is not supported for versions earlier than 4.0. Upgrade to 4.0 first.");

            // Both install folders are removed completely, so files that the new package no longer
            // contains do not stay behind. InstallFiles fills the folders again after the schema
            // update.
            this.RunSubtask(
                new DeleteDirectorySubtask
                {
                    Path = this.Options.ServicePath
                }
            );
            this.RunSubtask(
                new DeleteDirectorySubtask
                {
                    Path = this.Options.WebAppPath
                }
            );

            // With false as the second argument, a missing key does not throw. WriteUninstallInfo
            // writes both keys again near the end of Upgrade.
            Registry.LocalMachine.DeleteSubKeyTree(@"SOFTWARE\Privobex\BuildMaster", false);
            Registry.LocalMachine.DeleteSubKeyTree(@"SOFTWARE\Microsoft\Windows\CurrentVersion\Uninstall\BuildMaster", false);

            this.DeleteOldStartMenuItems();

            this.LogInformation("Updating database schema...");
            // This uses the same version-based tool choice as Install.
            if (InstallerApplication.InstallerVersion < new UniversalPackageVersion(6, 2, 0))
            {
                this.RunSubtask(
                    new RunProcessSubtask
                    {
                        FileName = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "SqlScripts", "dbupdater.exe"),
                        Arguments = $"update Scripts.gz \"{this.Options.ConnectionString}\"",
                        WorkingDirectory = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "SqlScripts")
                    }
                );
            }
            else
            {
                this.RunSubtask(
                    new RunProcessSubtask
                    {
                        FileName = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "SqlScripts", "inedosql.exe"),
                        Arguments = $"update SqlScripts.zip --connection-string=\"{this.Options.ConnectionString}\"",
                        WorkingDirectory = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "SqlScripts")
                    }
                );
            }

            // oldVersion is passed through so InstallFiles can decide whether the Extensions copy
            // is upgrade-only.
            this.InstallFiles(oldVersion);

            // Only upgrades from below 6.0.7 rewrite the shared config file and the two temp-path
            // rows. Example: an upgrade from 6.0.6 rewrites them, while one from 6.0.7 keeps the
            // existing values.
            if (oldVersion < new UniversalPackageVersion(6, 0, 7))
            {
                this.WriteSharedConfigFile();

                using (var connection = new SqlConnection(this.Options.ConnectionString))
                {
                    connection.Open();
                    this.SetUserContext(connection);
                    this.SetConfigValue(connection, "System.ServiceTempPath", this.Options.ServiceTempPath);
                    this.SetConfigValue(connection, "System.WebTempPath", this.Options.WebTempPath);
                }
            }

            this.WriteStartMenuItems();

            this.WriteUninstallInfo();

            // This updates the existing IIS site configuration only and does not create an app
            // pool or site; a failure only produces a warning.
            if (this.Options.ConfigureIIS)
            {
                this.LogDebug("Updating IIS configuration...");
                try
                {
                    IIS.Current.UpdateWebSiteConfiguration("BuildMaster");
                }
                catch (Exception ex)
                {
                    this.LogWarning("Unable to update IIS configuration: " + ex.Message);
                    this.LogDebug(ex.ToString());
                }
            }

            // This restarts the app pool that was stopped at the start of Upgrade when the
            // integrated web server is not used.
            if (!this.Options.UseIntegratedWebServer)
            {
                try
                {
                    this.RunSubtask(
                        new StartIISAppPoolSubtask
                        {
                            AppPool = "BuildMasterAppPool"
                        }
                    );
                }
                catch (Exception ex)
                {
                    this.LogWarning("Unable to start IIS application pool: " + ex.Message);
                    this.LogDebug(ex.ToString());
                }
            }

            // The services start last, once the files, schema and configuration are all in place.
            this.LogInformation("Starting the BuildMaster service...");
            this.RunSubtask(
                new StartServiceSubtask
                {
                    ServiceName = "INEDOBMSVC"
                }
            );

            if (this.Options.UseIntegratedWebServer)
            {
                this.LogInformation("Starting the Integrated Web Server...");
                this.RunSubtask(
                    new StartServiceSubtask
                    {
                        ServiceName = "INEDOBMWEBSRV"
                    }
                );
            }
        }

        /// <summary>
        /// Removes the shortcut folder and its contents under the all-users Start Menu. Every
        /// exception is swallowed, including the DirectoryNotFoundException that Directory.Delete
        /// throws when the folder does not exist.
        /// </summary>
        private void DeleteOldStartMenuItems()
        {
            this.LogDebug("Deleting old start menu items...");
            var basePath = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.CommonStartMenu), "Privobex");
            try
            {
                Directory.Delete(Path.Combine(basePath, "BuildMaster"), true);
            }
            catch
            {
            }
        }

        private void WriteStartMenuItems()
        {
            this.LogInformation("Creating start menu items...");

            try
            {
                var createItems = new CreateStartMenuItemsSubtask()
                {
                    RootPath = @"Privobex\BuildMaster"
                };
                createItems.Items.Add("BuildMaster", $"http://localhost:{this.Options.Port}/", Path.Combine(this.Options.WebAppPath, "favicon.ico"));
                createItems.Items.Add("BuildMaster Documentation", "https://vendor.example/support/documentation/buildmaster");
                this.RunSubtask(createItems);
            }
            catch (Exception ex)
            {
                this.LogWarning("Error creating start menu items: " + ex.Message);
                this.LogDebug(ex.ToString());
            }
        }

        /// <summary>
        /// Copies the WebApp, Service and Extensions folders, resolved against the current working
        /// directory, to their configured targets. The Extensions copy is upgrade-only only when
        /// Options.Upgrade is set, the old version is at least 4.0.0 and the installer is below
        /// 5.0.0. Example: upgrading 4.3 with installer 4.9 gives true, and with installer 5.0
        /// gives false.
        /// </summary>
        private void InstallFiles(UniversalPackageVersion oldVersion)
        {
            this.RunSubtask(
                new CopyFilesSubtask
                {
                    SourceDirectory = "WebApp",
                    TargetDirectory = this.Options.WebAppPath
                }
            );

            this.RunSubtask(
                new CopyFilesSubtask
                {
                    SourceDirectory = "Service",
                    TargetDirectory = this.Options.ServicePath
                }
            );

            this.RunSubtask(
                new CopyFilesSubtask
                {
                    SourceDirectory = "Extensions",
                    TargetDirectory = this.Options.ExtensionsPath,
                    UpgradeOnly = this.Options.Upgrade && oldVersion >= new UniversalPackageVersion(4, 0, 0) && InstallerApplication.InstallerVersion < new UniversalPackageVersion(5, 0, 0)
                }
            );
        }

        /// <summary>
        /// Checks for an existing BuildMaster database and creates one if one does not exist.
        /// </summary>
        private void CheckCreateDB()
        {
            // The database name comes from Initial Catalog, or "BuildMaster" when that is empty.
            // When a name is present, it is cleared in this copy of the builder so the connection
            // opens on the server's default database, since the named database may not exist yet.
            var builder = new SqlConnectionStringBuilder(this.Options.ConnectionString);
            var databaseName = builder.InitialCatalog;
            if (string.IsNullOrEmpty(databaseName))
            {
                databaseName = "BuildMaster";
            }
            else
            {
                builder.InitialCatalog = string.Empty;
            }

            // There are two escaped forms: single quotes are doubled for the N'...' literals, and
            // closing brackets are doubled for the [...] identifiers. Example: the name O'Brien]X
            // becomes O''Brien]X as a literal and O'Brien]]X as an identifier.
            var literalName = databaseName.Replace("'", "''");
            var bracketedName = databaseName.Replace("]", "]]");

            using (var connection = new SqlConnection(builder.ToString()))
            {
                connection.Open();

                this.LogDebug("Checking database...");
                // DB_ID returns NULL only for a missing database, so CREATE runs just once and an
                // existing database is left unchanged.
                using (var command = new SqlCommand("IF DB_ID(N'" + literalName + "') IS NULL CREATE DATABASE [" + bracketedName + "] COLLATE SQL_Latin1_General_CP1_CI_AS", connection))
                {
                    command.ExecuteNonQuery();
                }

                this.LogDebug("Determining database collation...");
                // When the collation differs from SQL_Latin1_General_CP1_CI_AS, it is changed only
                // if the database has no tables. Otherwise the method warns and returns, leaving
                // the collation as it is.
                using (var command = new SqlCommand("SELECT DATABASEPROPERTYEX(N'" + literalName + "', 'Collation')", connection))
                {
                    var collation = command.ExecuteScalar().ToString();
                    this.LogDebug("Collation is " + collation);

                    if (collation != "SQL_Latin1_General_CP1_CI_AS")
                    {
                        this.LogDebug("Determining if database is empty...");

                        using (var command2 = new SqlCommand("SELECT COUNT(*) FROM [" + bracketedName + "].INFORMATION_SCHEMA.TABLES", connection))
                        {
                            // Counts the tables in the target database through its own
                            // INFORMATION_SCHEMA. Any count above zero stops the collation change.
                            if (Convert.ToInt32(command2.ExecuteScalar()) > 0)
                            {
                                this.LogWarning("Database already has tables defined; will not attempt to change collation");
                                return;
                            }
                        }

                        this.LogDebug("Attempting to update collation...");

                        using (var command3 = new SqlCommand("ALTER DATABASE [" + bracketedName + "] COLLATE SQL_Latin1_General_CP1_CI_AS", connection))
                        {
                            command3.ExecuteNonQuery();
                        }
                        this.LogDebug("Collation set");
                    }
                }
            }
        }
        /// <summary>
        /// Puts the bytes of 'Admin' into the session's CONTEXT_INFO. The value lasts only for this
        /// connection's session, so callers run this method on the same open connection right
        /// before SetConfigValue.
        /// </summary>
        private void SetUserContext(SqlConnection connection)
        {
            this.LogDebug("Setting DB user context to Admin...");
            using (var cmd = new SqlCommand("DECLARE @ctx VARBINARY(MAX) SET @ctx = CAST('Admin' AS VARBINARY(MAX)) SET CONTEXT_INFO @ctx", connection))
            {
                cmd.ExecuteNonQuery();
            }
            this.LogDebug("User context set.");
        }
        /// <summary>
        /// Calls the Configuration_SetValue stored procedure with the key and text. A null value is
        /// sent as an empty string rather than as a parameter with no value.
        /// </summary>
        private void SetConfigValue(SqlConnection connection, string key, string value)
        {
            using (var cmd = new SqlCommand("Configuration_SetValue", connection))
            {
                cmd.CommandType = System.Data.CommandType.StoredProcedure;

                cmd.Parameters.AddWithValue("@Key_Name", key);
                cmd.Parameters.AddWithValue("@Value_Text", value ?? string.Empty);

                cmd.ExecuteNonQuery();
            }
        }
        private void AddUserRole(string connString, string userAccount)
        {
            string userName;
            string domainName;
            SplitUserAccount(userAccount, out userName, out domainName);
            // SplitUserAccount already uses the machine name when there is no domain; this step
            // also maps "." to it. Example: ".\build" on BUILD01 becomes BUILD01\build.
            if (string.IsNullOrEmpty(domainName) || domainName == ".")
                domainName = Environment.MachineName;

            // The service account names LocalSystem and NetworkService are mapped to their NT
            // AUTHORITY principal names. Example: LocalSystem becomes NT AUTHORITY\SYSTEM.
            if (userName == "LocalSystem")
            {
                userName = "SYSTEM";
                domainName = "NT AUTHORITY";
            }
            else if (userName == "NetworkService")
            {
                userName = "NETWORK SERVICE";
                domainName = "NT AUTHORITY";
            }

            // The bracket-escaped form is used inside T-SQL identifiers. The sp_addrolemember call
            // below passes the unescaped name as a parameter, which needs no escaping.
            var escapedPrincipal = (domainName + "\\" + userName).Replace("]", "]]");

            using (var connection = new SqlConnection(connString))
            {
                connection.Open();
                // CREATE USER fails when the user already exists, for example on a second run.
                // That error is only logged, so the role step still runs.
                try
                {
                    var query = $"CREATE USER [{escapedPrincipal}] FOR LOGIN [{escapedPrincipal}]";
                    // DEFAULT_SCHEMA is added only for principals outside NT AUTHORITY.
                    if (domainName != "NT AUTHORITY")
                    {
                        query += " WITH DEFAULT_SCHEMA=[dbo]";
                    }

                    using (var command = new SqlCommand(query, connection))
                    {
                        this.LogDebug("Executing script: " + query);
                        command.ExecuteNonQuery();
                    }
                }
                catch (Exception ex)
                {
                    this.LogWarning(ex.ToString());
                }

                // sp_addrolemember is tried first. If it throws, ALTER ROLE ... ADD MEMBER is
                // tried instead, and a failure of that fallback is only logged as a warning.
                try
                {
                    using (var command = new SqlCommand
                    {
                        CommandType = System.Data.CommandType.StoredProcedure,
                        CommandText = "sp_addrolemember",
                        Connection = connection
                    })
                    {
                        command.Parameters.AddWithValue("@rolename", "BuildMasterUser_Role");
                        command.Parameters.AddWithValue("@membername", $"{domainName}\\{userName}");

                        this.LogDebug("Executing sp_addrolemember stored procedure....");
                        command.ExecuteNonQuery();
                    }
                }
                catch (Exception innerException)
                {
                    this.LogDebug("sp_addrolemember execution failed - attempting to use new SQL 2012 syntax (ALTER ROLE ... ADD MEMBER ...)");
                    this.LogDebug(innerException.ToString());

                    try
                    {
                        var query = "ALTER ROLE [BuildMasterUser_Role] ADD MEMBER [" + escapedPrincipal + "]";
                        using (var command = new SqlCommand(query, connection))
                        {
                            this.LogDebug("Executing script: " + query);
                            command.ExecuteNonQuery();
                        }
                    }
                    catch (Exception ex)
                    {
                        this.LogWarning(ex.ToString());
                    }
                }
            }
        }
        /// <summary>
        /// Splits the account on backslashes. Example: "CORP\build" gives user build and domain
        /// CORP; "build" gives user build and the machine name; "a\b\c" keeps the whole string as
        /// the user with the machine name. A null account throws from Split.
        /// </summary>
        private static void SplitUserAccount(string userAccount, out string userName, out string domainName)
        {
            var parts = userAccount.Split(new[] { '\\' });
            if (parts.Length == 1)
            {
                userName = parts[0];
                domainName = Environment.MachineName;
            }
            else if (parts.Length == 2)
            {
                userName = parts[1];
                domainName = parts[0];
            }
            else
            {
                userName = userAccount;
                domainName = Environment.MachineName;
            }
        }
        /// <summary>
        /// Writes the connection string, the integrated web server flag, the encryption key and the
        /// web server URL prefixes to a config file under the common application data folder.
        /// Install always calls this, while Upgrade calls it only from versions below 6.0.7.
        /// </summary>
        private void WriteSharedConfigFile()
        {
            this.RunSubtask(
                new WriteSharedConfigFileSubtask
                {
                    FileName = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData), "Privobex", "SharedConfig", "BuildMaster.config"),
                    ConnectionString = this.Options.ConnectionString,
                    WebServerEnabled = this.Options.UseIntegratedWebServer,
                    EncryptionKey = this.Options.EncryptionKey,
                    WebServerUrls = this.Options.WebServerPrefixes
                }
            );
        }

        /// <summary>
        /// Writes the uninstall entry and the key holding the service and web paths, which Upgrade
        /// deletes before calling this again. EstimatedSize is in kilobytes, so the 4 MiB fallback
        /// is recorded as 4096.
        /// </summary>
        private void WriteUninstallInfo()
        {
            long size = 4 * 1024 * 1024;
            try
            {
                // Sums the byte sizes of the Service and WebApp source folders relative to the
                // current directory. Any I/O error keeps the 4 MiB fallback.
                size = Directory.EnumerateFiles("Service", "*", SearchOption.AllDirectories)
                    .Concat(Directory.EnumerateFiles("WebApp", "*", SearchOption.AllDirectories))
                    .Sum(f => new FileInfo(f).Length);
            }
            catch
            {
            }

            this.RunSubtask(
                new WriteRegistryKeySubtask
                {
                    RegistryHive = RegistryHive.LocalMachine,
                    Subkey = @"SOFTWARE\Microsoft\Windows\CurrentVersion\Uninstall\BuildMaster",
                    Values =
                    {
                        { "NoModify", 1 },
                        { "NoRepair", 1 },
                        { "DisplayName", "BuildMaster" },
                        { "DisplayIcon", Path.Combine(this.Options.WebAppPath, "favicon.ico") },
                        { "EstimatedSize", (int)(size / 1024) },
                        { "HelpLink", "https://vendor.example/support" },
                        { "Publisher", "Privobex, LLC" },
                        { "DisplayVersion", typeof(InstallBuildMasterTask).Assembly.GetCustomAttribute<AssemblyInformationalVersionAttribute>().InformationalVersion },
                        { "UninstallString", Path.Combine(this.Options.ServicePath, "bmuninstall.exe") }
                    }
                }
            );

            this.RunSubtask(
                new WriteRegistryKeySubtask
                {
                    RegistryHive = RegistryHive.LocalMachine,
                    Subkey = @"SOFTWARE\Privobex\BuildMaster",
                    Values =
                    {
                        { "ServicePath", this.Options.ServicePath },
                        { "WebPath", this.Options.WebAppPath }
                    }
                }
            );
        }

        /// <summary>
        /// Names the backup after the installer version being installed, not the one being
        /// replaced. If that file exists, " (2)", " (3)" and so on are added until a free name is
        /// found. Example: when the plain name and the (2) name both exist, (3) is used.
        /// </summary>
        private void BackupDatabase()
        {
            this.LogInformation("Backing up database to " + this.Options.DatabaseBackupPath + "...");

            var v = InstallerApplication.InstallerVersion.ToString();

            Directory.CreateDirectory(this.Options.DatabaseBackupPath);

            string backupFile = Path.Combine(this.Options.DatabaseBackupPath, "BuildMaster-Pre" + v + ".bak");
            int i = 2;
            while (File.Exists(backupFile))
            {
                backupFile = Path.Combine(this.Options.DatabaseBackupPath, $"BuildMaster-Pre{v} ({i}).bak");
                i++;
            }

            this.LogDebug("Backup file: " + backupFile);

            using (var conn = new SqlConnection(this.Options.ConnectionString))
            {
                conn.Open();
                // The database is taken from the opened connection's Database property. COPY_ONLY
                // keeps this backup out of the regular backup sequence, NOINIT appends to an
                // existing file instead of overwriting it, and the path and name are escaped as a
                // literal and an identifier.
                using (var cmd = new SqlCommand($"BACKUP DATABASE [{conn.Database.Replace("]", "]]")}] TO DISK = N'{backupFile.Replace("'", "''")}' WITH NOFORMAT, NOINIT, COPY_ONLY, NAME = N'BuildMaster-Pre{v}', SKIP", conn))
                {
                    // The command timeout is set to 900 seconds instead of the 30-second default,
                    // because a backup of a large database can take longer than that.
                    cmd.CommandTimeout = 15 * 60 /* 15 minutes in sec */;
                    cmd.ExecuteNonQuery();
                }
            }

            this.LogDebug("Backup completed.");
        }
    }
}
