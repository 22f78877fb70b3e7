/*
 * Applies change scripts embedded in the assembly to a database, from command-line arguments or
 * from an interactive menu. Run parses the arguments into ConnectionString, Initialize and
 * ExportFileName and passes the one command name to RunCommand. The interactive loop prompts for
 * the same values before it calls RunCommand. Each command that needs scripts decodes them again
 * from the compressed "ChangeScripts" manifest resource. UpdateAsync compares the database's
 * execution history with the packaged scripts, runs the missing ones in release order, then runs
 * every additional script. An error-level message from the connection stops the run.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Reflection;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading;
using System.Threading.Tasks;
using Privobex;
using Privobex.Diagnostics;
using Privobex.Extensibility.DatabaseConnections;

namespace Privobex.BuildMaster.DatabaseConnections
{
    /// <summary>
    /// Base for a concrete updater per database provider. The new() constraint lets GetConnection
    /// create a provider connection without arguments, and IChangeScriptExecuter supplies the
    /// state, initialization and execution calls used by the commands.
    /// </summary>
    public abstract class DatabaseUpdaterProgram<TConnection> where TConnection : DatabaseConnection, IChangeScriptExecuter, new()
    {
        /// <summary>
        /// Reset at the start of UpdateAsync, set by Connection_MessageLogged for error-level
        /// messages, and checked after each change script runs.
        /// </summary>
        private bool errorMessageReceived;
        /// <summary>
        /// Created only by RunInteractive. In command-line mode it stays null, so CancellationToken
        /// yields CancellationToken.None.
        /// </summary>
        private CancellationTokenSource cancelSource;

        protected DatabaseUpdaterProgram()
        {
            // GetDefaultExportName calls the abstract GetReleaseName, so the override runs before
            // the derived constructor body and must not rely on state that body sets.
            this.ExportFileName = this.GetDefaultExportName();
        }

        /// <summary>
        /// Gets a cancellation token.
        /// </summary>
        public CancellationToken CancellationToken => this.cancelSource?.Token ?? CancellationToken.None;

        /// <summary>
        /// Gets or sets the connection string to use when updating the database.
        /// </summary>
        public string ConnectionString { get; set; }

        /// <summary>
        /// Gets or sets value indicating whether to initialize the database on update.
        /// </summary>
        public bool Initialize { get; set; }

        /// <summary>
        /// Gets or sets the export file name.
        /// </summary>
        public string ExportFileName { get; set; }

        /// <summary>
        /// Gets the name of the product being updated, e.g. "BuildMaster".
        /// </summary>
        public string Product
        {
            get
            {
                // Taken from the concrete subclass's assembly. It is null when that assembly has
                // no AssemblyProductAttribute.
                return this.GetType().Assembly.GetCustomAttribute<AssemblyProductAttribute>()?.Product;
            }
        }

        /// <summary>
        /// Invokes the program with the specified arguments.
        /// </summary>
        /// <param name="args">Program arguments.</param>
        /// <returns>Process exit code.</returns>
        public int Run(string[] args)
        {
            // Any argument not starting with '/' or '-' counts as a command. For example, "update
            // /conn=x" yields one command, "update".
            var commandNames = args.Where(a => !a.StartsWith("/") && !a.StartsWith("-")).ToList();
            if (commandNames.Count == 0)
            {
                // With no command, the menu is shown only when a person can type at the console.
                // Redirected input gets usage text and exit code -1.
                if (!Console.IsInputRedirected)
                {
                    this.RunInteractive();
                    return 0;
                }
                else
                {
                    WriteUsage();
                    return -1;
                }
            }
            else if (commandNames.Count > 1)
            {
                Console.Error.WriteLine("Only one command can be specified.");
                WriteUsage();
                return -1;
            }

            // Each option loses all leading '/' and '-' characters and is split at the first '='
            // only, so values may contain '='. For example, "/conn=Server=a;Database=b" gives key
            // "conn" and value "Server=a;Database=b", while "-init" gives key "init" and a null
            // value.
            foreach (var arg in args.Where(o => o.StartsWith("/") || o.StartsWith("-")).Select(o => new { s = o, kvp = o.TrimStart('/', '-').Split(new[] { '=' }, 2) }).Select(a => new KeyValuePair<string, string>(a.kvp[0], a.kvp.Length > 1 ? a.kvp[1] : null)))
            {
                if (string.Equals(arg.Key, "conn", StringComparison.OrdinalIgnoreCase))
                {
                    if (string.IsNullOrWhiteSpace(arg.Value))
                    {
                        Console.Error.WriteLine("Expected connection string after /conn= option.");
                        return -1;
                    }

                    this.ConnectionString = arg.Value;
                }
                else if (string.Equals(arg.Key, "init", StringComparison.OrdinalIgnoreCase))
                {
                    // A bare /init or an empty value means true. Any value other than yes, y or
                    // true, such as "false" or "1", means false.
                    this.Initialize = string.IsNullOrWhiteSpace(arg.Value)
                        || string.Equals(arg.Value, "yes", StringComparison.OrdinalIgnoreCase)
                        || string.Equals(arg.Value, "y", StringComparison.OrdinalIgnoreCase)
                        || string.Equals(arg.Value, "true", StringComparison.OrdinalIgnoreCase);
                }
                else if (string.Equals(arg.Key, "file", StringComparison.OrdinalIgnoreCase))
                {
                    // An empty /file= value leaves the default export name in place.
                    if (!string.IsNullOrWhiteSpace(arg.Value))
                    {
                        this.ExportFileName = arg.Value;
                    }
                }
                else
                {
                    // An unknown option stops the program before any command runs, even if earlier
                    // options were valid.
                    Console.Error.WriteLine("Invalid option: " + arg.Key);
                    WriteUsage();
                    return -1;
                }
            }

            // All options are applied before the command runs, so their position relative to the
            // command name does not matter.
            return this.RunCommand(commandNames[0]);
        }

        /// <summary>
        /// Returns UTC ticks for when the package was built. Info converts them to local time for
        /// display.
        /// </summary>
        protected abstract long GetCreationTicks();

        private void RunInteractive()
        {
            this.cancelSource = new CancellationTokenSource();
            // Setting e.Cancel keeps the process alive on Ctrl+C. The token is cancelled instead,
            // which aborts a running VIEW or UPDATE and ends the menu loop at its next check.
            Console.CancelKeyPress += (s, e) =>
            {
                this.cancelSource.Cancel();
                e.Cancel = true;
            };

            // Cancellation is checked only here, once per pass, so after Ctrl+C the loop ends when
            // the current command and prompt finish.
            while (!this.CancellationToken.IsCancellationRequested)
            {
                Console.WriteLine();
                Console.WriteLine(this.Product + " v" + this.GetReleaseName() + " Database Updater (interactive mode)");
                Console.WriteLine(" VIEW: View change script execution history");
                Console.WriteLine(" LIST: List change scripts in package");
                Console.WriteLine(" INFO: Display info about this package");
                Console.WriteLine(" UPDATE: Update database schema");
                Console.WriteLine(" EXPORT: Writes all of the scripts in this package to a zip file");
                Console.WriteLine(" HELP: Display usage information");
                Console.WriteLine(" QUIT: Exit this menu");
                Console.WriteLine();
                Console.Write(">> ");
                string command = Console.ReadLine();
                // QUIT, Q and EXIT are matched case-insensitively and leave without running a
                // command.
                if (string.Equals(command, "QUIT", StringComparison.OrdinalIgnoreCase) || string.Equals(command, "Q", StringComparison.OrdinalIgnoreCase) || string.Equals(command, "EXIT", StringComparison.OrdinalIgnoreCase))
                    return;

                if (string.Equals(command, "VIEW", StringComparison.OrdinalIgnoreCase) || string.Equals(command, "UPDATE", StringComparison.OrdinalIgnoreCase))
                {
                    // Repeats until a connection string is available. Blank input keeps the value
                    // shown in brackets, whether it came from /conn or an earlier prompt.
                    while (true)
                    {
                        Console.WriteLine();
                        Console.Write("ConnectionString");
                        if (!string.IsNullOrWhiteSpace(this.ConnectionString))
                            Console.Write(" [" + this.ConnectionString + "]>> ");
                        else
                            Console.Write(">> ");
                        string connectionString = Console.ReadLine().Trim();
                        if (!string.IsNullOrWhiteSpace(connectionString))
                        {
                            this.ConnectionString = connectionString;
                            break;
                        }
                        else if (!string.IsNullOrWhiteSpace(this.ConnectionString))
                        {
                            break;
                        }
                        else
                        {
                            Console.WriteLine("Connection string is required.");
                        }
                    }
                }

                if (string.Equals(command, "UPDATE", StringComparison.OrdinalIgnoreCase))
                {
                    Console.WriteLine();
                    Console.Write("InitializeDb [true]>> ");
                    string init = Console.ReadLine().Trim();
                    // Same rule as /init: blank input, which the bracketed default shows, means
                    // true.
                    this.Initialize = string.IsNullOrWhiteSpace(init)
                        || string.Equals(init, "yes", StringComparison.OrdinalIgnoreCase)
                        || string.Equals(init, "y", StringComparison.OrdinalIgnoreCase)
                        || string.Equals(init, "true", StringComparison.OrdinalIgnoreCase);
                }

                if (string.Equals(command, "EXPORT", StringComparison.OrdinalIgnoreCase))
                {
                    Console.WriteLine();
                    Console.Write("ExportFileName [" + this.ExportFileName + "]>> ");
                    string fileName = Console.ReadLine().Trim();
                    if (!string.IsNullOrWhiteSpace(fileName))
                    {
                        this.ExportFileName = fileName;
                    }
                }

                // The exit code is discarded here. An unknown command prints an error and the menu
                // is shown again.
                this.RunCommand(command);
            }
        }

        private static void WriteUsage()
        {
            Console.WriteLine();
            Console.WriteLine("This tool updates the database schema by executing change scripts.");
            Console.WriteLine();
            Console.WriteLine("Usage: ");
            // Shows the entry executable's file name, which may differ from the assembly of the
            // concrete subclass.
            Console.WriteLine("  " + Path.GetFileName(Assembly.GetEntryAssembly().Location) + " COMMAND <options>");
            Console.WriteLine();
            Console.WriteLine("COMMAND is one of:");
            Console.WriteLine();
            Console.WriteLine("VIEW: View change script execution history");
            Console.WriteLine("Options:");
            Console.WriteLine("  /conn=<connection string> (required)");
            Console.WriteLine();
            Console.WriteLine("LIST: List change scripts in package");
            Console.WriteLine();
            Console.WriteLine("INFO: Display info about this package");
            Console.WriteLine();
            Console.WriteLine("UPDATE: Update database schema by executing change scripts");
            Console.WriteLine("Options:");
            Console.WriteLine("  /conn=<connection string> (required)");
            Console.WriteLine("  /init=<true/false>");
            Console.WriteLine();
            Console.WriteLine("EXPORT: Writes all of the scripts contained in this package to a zip file");
            Console.WriteLine("Options:");
            Console.WriteLine("  /file=<zip file name>");
        }

        /// <summary>
        /// Each command gets a fresh connection built from the current ConnectionString, and the
        /// caller disposes it through using.
        /// </summary>
        private TConnection GetConnection()
        {
            var connection = new TConnection();
            connection.ConnectionString = this.ConnectionString;
            return connection;
        }

        private int RunCommand(string commandName)
        {
            // Any failure becomes exit code -1. Cancellation is not printed, because the user
            // asked for it.
            try
            {
                if (string.Equals(commandName, "VIEW", StringComparison.OrdinalIgnoreCase))
                {
                    // Blocking on GetAwaiter().GetResult rethrows the task's own exception instead
                    // of an AggregateException. If the token is already cancelled, Task.Run does
                    // not start and an OperationCanceledException is thrown.
                    Task.Run(this.ViewAsync, this.CancellationToken).GetAwaiter().GetResult();
                }
                else if (string.Equals(commandName, "LIST", StringComparison.OrdinalIgnoreCase))
                {
                    this.List();
                }
                else if (string.Equals(commandName, "INFO", StringComparison.OrdinalIgnoreCase))
                {
                    this.Info();
                }
                else if (string.Equals(commandName, "UPDATE", StringComparison.OrdinalIgnoreCase))
                {
                    // UPDATE returns its own code. The other successful commands fall through to
                    // 0.
                    return Task.Run(this.UpdateAsync, this.CancellationToken).GetAwaiter().GetResult();
                }
                else if (string.Equals(commandName, "EXPORT", StringComparison.OrdinalIgnoreCase))
                {
                    this.Export();
                }
                else if (string.Equals(commandName, "HELP", StringComparison.OrdinalIgnoreCase))
                {
                    WriteUsage();
                }
                else
                {
                    Console.Error.WriteLine("Invalid command: " + commandName);
                    return -1;
                }
            }
            catch (Exception ex)
            {
                if (!(ex is OperationCanceledException))
                    Console.Error.WriteLine(ex.ToString());
                return -1;
            }

            return 0;
        }

        private async Task ViewAsync()
        {
            using (var connection = this.GetConnection())
            {
                ChangeScriptState state = await connection.GetStateAsync(this.CancellationToken);
                // An uninitialized database prints a message but still counts as success for the
                // exit code.
                if (!state.IsInitialized)
                {
                    Console.WriteLine("The database has not been initialized.");
                    return;
                }
                Console.WriteLine("Change scripter version: " + state.ChangeScripterVersion);
                Console.WriteLine("Execution history:");
                foreach (var s in state.Scripts)
                {
                    // The script id is padded to three digits, so id 7 prints as "#007". It is
                    // followed by the success flag, local execution time and name.
                    Console.WriteLine($"  #{s.Id.ScriptId:000} {s.SuccessfullyExecuted} {s.ExecutionDate.ToLocalTime()} {s.Name}");
                }
            }
        }

        private void List()
        {
            // Reads only the packaged scripts, so LIST needs no connection string.
            var scripts = this.GetChangeScripts();

            Console.WriteLine("Change scripts:");
            foreach (var s in scripts.ChangeScripts)
            {
                Console.WriteLine("  " + s.Name);
            }

            Console.WriteLine();
            Console.WriteLine("Additional scripts:");
            foreach (var s in scripts.AdditionalScripts)
            {
                Console.WriteLine("  " + s.Name);
            }
        }

        private void Info()
        {
            Console.WriteLine("Application: " + Assembly.GetEntryAssembly().GetCustomAttribute<AssemblyProductAttribute>()?.Product);
            Console.WriteLine("Package generated on: " + new DateTime(this.GetCreationTicks(), DateTimeKind.Utc).ToLocalTime());
            // Uses the provider type's DisplayNameAttribute. If the attribute is missing, the
            // value prints empty.
            Console.WriteLine("Database Provider: " + typeof(TConnection).GetCustomAttribute<DisplayNameAttribute>()?.DisplayName);
        }

        private async Task<int> UpdateAsync()
        {
            using (var connection = this.GetConnection())
            {
                this.errorMessageReceived = false;
                // The handler is attached before the first database call, so every message logged
                // during this update is echoed to the console.
                connection.MessageLogged += this.Connection_MessageLogged;

                ChangeScriptState state = await connection.GetStateAsync(this.CancellationToken);

                if (!state.IsInitialized)
                {
                    // Initialization runs only when allowed. The state is read again afterwards so
                    // the version and history reflect the new database.
                    if (this.Initialize)
                    {
                        await connection.InitializeDatabaseAsync(this.CancellationToken);
                        state = await connection.GetStateAsync(this.CancellationToken);
                    }
                    else
                    {
                        Console.Error.WriteLine("The database has not been initialized.");
                        return -1;
                    }
                }

                // Only change scripter versions 1 and 2 are understood. Version 0, or anything
                // above 2, ends the update before any script is read.
                if (state.ChangeScripterVersion < 1 || state.ChangeScripterVersion > 2)
                {
                    Console.Error.WriteLine("Unsupported change script version: " + state.ChangeScripterVersion);
                    return -1;
                }

                Console.WriteLine("Determining which change scripts need to be run...");

                var change = this.GetChangeScripts();

                List<PackagedChangeScript> scriptsToRun;
                // Version 2 matches executed scripts by Guid. Version 1 matches them by the
                // integer script id.
                if (state.ChangeScripterVersion == 2)
                {
                    var alreadyRan = state.Scripts.Select(s => s.Id.Guid.Value).ToHashSet();
                    // Missing scripts are ordered by numeric release, then by name. For example,
                    // (3,"b"), (4,"a") and (3,"a") run as (3,"a"), (3,"b"), (4,"a").
                    scriptsToRun = change.ChangeScripts.Where(s => !alreadyRan.Contains(s.Guid)).OrderBy(s => s.NumericReleaseNumber).ThenBy(s => s.Name).ToList();
                }
                else
                {
                    var alreadyRan = state.Scripts.Select(s => s.Id.ScriptId).ToSortedSet();
                    scriptsToRun = change.ChangeScripts.Where(s => !alreadyRan.Contains(s.Id)).OrderBy(s => s.NumericReleaseNumber).ThenBy(s => s.Name).ToList();
                }

                if (scriptsToRun.Count == 0)
                {
                    Console.WriteLine("Database is already up to date.");
                }
                else
                {
                    if (scriptsToRun.Count == 1)
                        Console.WriteLine("1 change script needs to be run.");
                    else
                        Console.WriteLine(scriptsToRun.Count + " change scripts need to be run.");

                    // Scripts run one at a time in that order. After the first one that logs an
                    // error-level message, the rest are skipped and the update returns -1.
                    foreach (var s in scriptsToRun)
                    {
                        await connection.ExecuteChangeScriptAsync(new ChangeScriptId(s.Id, s.NumericReleaseNumber, s.Guid), s.Name, s.Text, this.CancellationToken);

                        if (this.errorMessageReceived)
                            return -1;
                    }
                }

                // Additional scripts run on every successful update, even when no change script
                // was needed. Each one runs even if an earlier one failed, and any failure makes
                // the result -1.
                if (change.AdditionalScripts.Count > 0)
                {
                    bool errorOccurredInAdditionalScripts = false;
                    Console.WriteLine();
                    Console.WriteLine("Executing additional scripts...");
                    foreach (var s in change.AdditionalScripts)
                    {
                        Console.WriteLine("  " + s.Name + "...");
                        try
                        {
                            await connection.ExecuteQueryAsync(s.Text, this.CancellationToken);
                        }
                        catch (Exception ex)
                        {
                            Console.Error.WriteLine(ex.Message);
                            errorOccurredInAdditionalScripts = true;
                        }
                    }

                    if (errorOccurredInAdditionalScripts)
                    {
                        return -1;
                    }
                }
            }

            return 0;
        }

        private void Export()
        {
            // A relative name is resolved against the current directory. Path.Combine returns an
            // absolute ExportFileName unchanged.
            string fileName = Path.Combine(Environment.CurrentDirectory, this.ExportFileName);
            Console.WriteLine("Exporting all scripts to " + fileName + "...");

            // File.Create replaces any existing file with the same name.
            using (var file = File.Create(fileName))
            using (var zip = new ZipArchive(file, ZipArchiveMode.Create))
            {
                var change = this.GetChangeScripts();

                // Pads release numbers to the digit count of the number of change scripts. For
                // example, 120 scripts give Log10 ≈ 2.08, so the width is 2+1=3, the format is
                // "D3", and release 7 becomes "007".
                string releaseNumberFormat = "D" + ((int)Math.Log10(change.ChangeScripts.Count) + 1);

                foreach (var script in change.ChangeScripts)
                {
                    string numericReleaseNumber = script.NumericReleaseNumber.ToString(releaseNumberFormat);
                    // Each change script goes under DDL-DML, in a folder named for its padded
                    // release number and escaped release name.
                    string path = $"DDL-DML/{numericReleaseNumber}. {Escape(script.ReleaseName)}/{EscapePath(script.Name)}";
                    ExportScript(zip, script, path, script.ModifiedTime);
                }

                // All additional scripts share one timestamp taken at export time, since they
                // carry no modified time.
                DateTime utcNow = DateTime.UtcNow;
                foreach (var script in change.AdditionalScripts)
                {
                    string path = $"OBJECTS/{EscapePath(script.Name)}";
                    ExportScript(zip, script, path, utcNow);
                }
            }

            Console.WriteLine("Export complete!");
        }

        private static string Escape(string fileName)
        {
            // Replaces every character that Path.GetInvalidFileNameChars reports for this platform
            // with '_'. The result is safe as a single file or folder name.
            return Regex.Replace(fileName, "[" + Regex.Escape(new string(Path.GetInvalidFileNameChars())) + "]", "_");
        }

        private static string EscapePath(string fileName)
        {
            // Same as Escape, but '/' is kept, so a script name such as "views/a:b" becomes nested
            // entries like "views/a_b" on platforms where ':' is invalid.
            return Regex.Replace(fileName, "[" + Regex.Escape(new string(Path.GetInvalidFileNameChars()).Replace("/", string.Empty)) + "]", "_");
        }

        private static void ExportScript(ZipArchive zip, Script script, string entryName, DateTime modifiedTime)
        {
            // Adds ".sql" unless the name already ends with it, in any letter case.
            if (!entryName.EndsWith(".sql", StringComparison.OrdinalIgnoreCase))
                entryName += ".sql";

            var entry = zip.CreateEntry(entryName);
            // The DateTime converts implicitly to the DateTimeOffset that
            // ZipArchiveEntry.LastWriteTime expects.
            entry.LastWriteTime = modifiedTime;
            using (var stream = entry.Open())
            using (var writer = new StreamWriter(stream, PrivobexLib.UTF8Encoding))
            {
                writer.Write(script.Text);
            }
        }

        private string GetDefaultExportName()
        {
            string product = this.GetType().Assembly.GetCustomAttribute<AssemblyProductAttribute>()?.Product;
            string releaseName = this.GetReleaseName();
            // Produces "<product>_ChangeScripts_<release>.zip", with invalid file-name characters
            // in both parts replaced by '_'.
            return Escape(product) + "_ChangeScripts_" + Escape(releaseName) + ".zip";
        }

        /// <summary>
        /// Called from the constructor through GetDefaultExportName, and also for the interactive
        /// menu header.
        /// </summary>
        protected abstract string GetReleaseName();

        private ChangeScriptInfo GetChangeScripts()
        {
            // The resource is looked up in the concrete subclass's assembly and decompressed again
            // on every call. No parsed copy is cached.
            using (var stream = new DeflateStream(this.GetType().Assembly.GetManifestResourceStream("ChangeScripts"), CompressionMode.Decompress))
            using (var reader = new BinaryReader(stream, Encoding.UTF8))
            {
                // The layout is read strictly in order: an Int32 count, then per script an Int32
                // id, 16 Guid bytes, Int64 UTC ticks, Int64 release number, and three BinaryReader
                // strings (release name, name, text). Then comes a second Int32 count of name/text
                // string pairs. Any change to the writer must keep this order.
                var scriptCount = reader.ReadInt32();
                var scripts = new List<PackagedChangeScript>(scriptCount);
                for (int i = 0; i < scriptCount; i++)
                {
                    var id = reader.ReadInt32();
                    var guid = new Guid(reader.ReadBytes(16));
                    var modifiedTime = new DateTime(reader.ReadInt64(), DateTimeKind.Utc);
                    var releaseNumber = reader.ReadInt64();
                    var releaseName = reader.ReadString();
                    var name = reader.ReadString();
                    var text = reader.ReadString();
                    scripts.Add(new PackagedChangeScript
                    {
                        Id = id,
                        Guid = guid,
                        ModifiedTime = modifiedTime,
                        NumericReleaseNumber = releaseNumber,
                        ReleaseName = releaseName,
                        Name = name,
                        Text = text
                    });
                }

                scriptCount = reader.ReadInt32();
                var additionalScripts = new List<Script>(scriptCount);
                for (int i = 0; i < scriptCount; i++)
                {
                    var name = reader.ReadString();
                    var text = reader.ReadString();
                    additionalScripts.Add(new Script
                    {
                        Name = name,
                        Text = text
                    });
                }

                return new ChangeScriptInfo
                {
                    ChangeScripts = scripts,
                    AdditionalScripts = additionalScripts
                };
            }
        }

        private void Connection_MessageLogged(object sender, LogMessageEventArgs e)
        {
            // Messages at Error level or above go to standard error and mark the update as failed.
            // Lower levels go to standard output.
            if (e.Level >= MessageLevel.Error)
            {
                Console.Error.WriteLine(e.Message);
                this.errorMessageReceived = true;
            }
            else
            {
                Console.WriteLine(e.Message);
            }
        }

        /// <summary>
        /// Result of GetChangeScripts. Change scripts are tracked in the database, while additional
        /// scripts are run on every update.
        /// </summary>
        private sealed class ChangeScriptInfo
        {
            public List<PackagedChangeScript> ChangeScripts { get; set; }
            public List<Script> AdditionalScripts { get; set; }
        }

        /// <summary>
        /// A tracked change script. Id serves version 1 history and Guid serves version 2 history,
        /// while release number and name set the run and export order.
        /// </summary>
        private sealed class PackagedChangeScript : Script
        {
            public int Id { get; set; }
            public Guid Guid { get; set; }
            public DateTime ModifiedTime { get; set; }
            public long NumericReleaseNumber { get; set; }
            public string ReleaseName { get; set; }
        }

        /// <summary>
        /// Name and SQL text shared by both kinds of script. Additional scripts use only these two
        /// fields.
        /// </summary>
        private class Script
        {
            public string Name { get; set; }
            public string Text { get; set; }
        }
    }
}
