/*
 * Runs on the far side of a remote job to bring a database up to date by applying the change
 * scripts it has not yet recorded. Serialize writes the provider and the scripts, and Deserialize
 * reads them back in the same order. ExecuteAsync then checks the database state, initializes it
 * if allowed, and runs the missing scripts in order of release number and then name. Before and
 * after each script it posts a short message, which DataReceived decodes into the
 * ChangeScriptExecuting or ChangeScriptExecuted event. The provider is disposed when execution
 * ends, whether it succeeds or fails.
 */
using System;
using System.IO;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Privobex.Agents;
using Privobex.BuildMaster.Extensibility.DatabaseConnections;
using Privobex.Diagnostics;
using Privobex.Extensibility.DatabaseConnections;
using Privobex.Serialization;

namespace Privobex.BuildMaster.DatabaseConnections;

public sealed class ExecuteChangeScriptsJob : RemoteJob
{
    /// <summary>
    /// This byte is the last field of each progress message. DataReceived matches on it and ignores
    /// any other value.
    /// </summary>
    private const byte ChangeScriptExecutingCode = 0;
    private const byte ChangeScriptExecutedCode = 1;
    public event EventHandler<ChangeScriptEventArgs> ChangeScriptExecuting;
    public event EventHandler<ChangeScriptEventArgs> ChangeScriptExecuted;
    /// <summary>
    /// ExecuteAsync uses this through IChangeScriptExecuter for the state query, the initialization
    /// and the script runs.
    /// </summary>
    public DatabaseConnection Provider { get; set; }
    /// <summary>
    /// When this is false, an uninitialized database makes ExecuteAsync log an error and return
    /// without running any script.
    /// </summary>
    public bool InitializeDatabase { get; set; }
    public ChangeScript2[] ChangeScripts { get; set; }

    public override async Task<object> ExecuteAsync(CancellationToken cancellationToken)
    {
        try
        {
            var dbProvider = this.Provider as IChangeScriptExecuter;

            // Sends the provider's own messages to this job's log at the level the provider gave.
            this.Provider.MessageLogged += (s, e) => this.Log(e.Level, e.Message);
            var state = await dbProvider.GetStateAsync(cancellationToken);

            if (!state.IsInitialized)
            {
                if (this.InitializeDatabase)
                {
                    this.LogInformation("Initializing database...");
                    await dbProvider.InitializeDatabaseAsync(cancellationToken);
                    this.LogInformation("Database initialized.");
                }
                else
                {
                    this.LogError("The database has not been initialized.");
                    return null;
                }
            }

            var changeScripts = this.ChangeScripts;

            this.LogDebug("Total scripts in BuildMaster: " + changeScripts.Length);
            this.LogDebug("Scripts reported run in target database: " + state.Scripts.Count);
            this.LogDebug("Determining scripts that need to be run...");

            // Keeps only the scripts whose Script_Id has no match among the ids the database
            // reports as run. A match makes the selector yield null, and Where drops it. For
            // example, local ids 1, 2 and 3 with 2 recorded leave 1 and 3, which are then sorted
            // by release number and then by name.
            var scriptsToRun = changeScripts
                .GroupJoin(
                    state.Scripts,
                    s1 => s1.Script_Id,
                    s2 => s2.Id.ScriptId,
                    (s1, s2) => s2.Any() ? null : s1
                )
                .Where(cs => cs != null)
                .OrderBy(cs => cs.Numeric_Release_Number)
                .ThenBy(cs => cs.Script_Name)
                .ToList();

            this.LogDebug("Change scripts to run: " + scriptsToRun.Count);

            foreach (var script in scriptsToRun)
            {
                // Cancellation is checked only between scripts, so a script that has started is
                // left to the provider's own handling of the token.
                cancellationToken.ThrowIfCancellationRequested();
                // The executing notice goes out before the call. If the script throws, no executed
                // notice follows for it.
                this.NotifyChangeScriptExecuted(ChangeScriptExecutingCode, script.Script_Id, script.Script_Name);
                await dbProvider.ExecuteChangeScriptAsync(
                    new ChangeScriptId(
                        script.Script_Id,
                        script.Numeric_Release_Number,
                        script.Script_Guid
                    ),
                    script.Script_Name,
                    script.Script_Text,
                    cancellationToken
                );
                this.NotifyChangeScriptExecuted(ChangeScriptExecutedCode, script.Script_Id, script.Script_Name);
            }

            this.LogDebug("Database change script execution complete.");

            return null;
        }
        finally
        {
            // This also runs on error and cancellation. The null check covers a job whose provider
            // was never set.
            this.Provider?.Dispose();
        }
    }

    /// <summary>
    /// Layout: the provider, the initialize flag and the script count, then for each script its id,
    /// name, text, release number and 16-byte guid. Deserialize must read in exactly this order. A
    /// null name or text is written as empty, and a null array as a count of 0.
    /// </summary>
    public override void Serialize(Stream stream)
    {
        SlimBinaryFormatter.Serialize(this.Provider, stream);

        var writer = new BinaryWriter(stream, PrivobexLib.UTF8Encoding);
        writer.Write(this.InitializeDatabase);
        writer.Write(this.ChangeScripts?.Length ?? 0);

        if (this.ChangeScripts != null && this.ChangeScripts.Length > 0)
        {
            foreach (var changeScript in this.ChangeScripts)
            {
                writer.Write(changeScript.Script_Id);
                writer.Write(changeScript.Script_Name ?? string.Empty);
                writer.Write(changeScript.Script_Text ?? string.Empty);
                writer.Write(changeScript.Numeric_Release_Number);
                writer.Write(changeScript.Script_Guid.ToByteArray());
            }
        }
    }

    /// <summary>
    /// Reads the layout that Serialize writes. A count of 0 gives an empty array rather than null.
    /// </summary>
    public override void Deserialize(Stream stream)
    {
        this.Provider = (DatabaseConnection)SlimBinaryFormatter.Deserialize(stream);

        var reader = new BinaryReader(stream, PrivobexLib.UTF8Encoding);
        this.InitializeDatabase = reader.ReadBoolean();
        int length = reader.ReadInt32();
        this.ChangeScripts = new ChangeScript2[length];
        for (int i = 0; i < this.ChangeScripts.Length; i++)
        {
            int id = reader.ReadInt32();
            string name = reader.ReadString();
            string text = reader.ReadString();
            long numericReleaseNumber = reader.ReadInt64();
            // Guid.ToByteArray always gives 16 bytes, so this read stays in step with Serialize.
            var scriptGuid = new Guid(reader.ReadBytes(16));
            this.ChangeScripts[i] = new ChangeScript2()
            {
                Script_Id = id,
                Script_Name = name,
                Script_Text = text,
                Numeric_Release_Number = numericReleaseNumber,
                Script_Guid = scriptGuid
            };
        }
    }

    /// <summary>
    /// Nothing is written back, which matches the null that ExecuteAsync returns.
    /// </summary>
    public override void SerializeResponse(Stream stream, object result)
    {
    }

    public override object DeserializeResponse(Stream stream)
    {
        return null;
    }

    /// <summary>
    /// Decodes a message built by NotifyChangeScriptExecuted: the id, then the name, then the code
    /// byte.
    /// </summary>
    protected override void DataReceived(byte[] data)
    {
        using (var stream = new MemoryStream(data, writable: false))
        {
            var reader = new BinaryReader(stream, PrivobexLib.UTF8Encoding);
            int scriptId = reader.ReadInt32();
            string scriptName = reader.ReadString();
            byte code = reader.ReadByte();
            var args = new ChangeScriptEventArgs(scriptId, scriptName);
            if (code == ChangeScriptExecutingCode)
                this.OnChangeScriptExecuting(args);
            else if (code == ChangeScriptExecutedCode)
                this.OnChangeScriptExecuted(args);
        }
    }

    /// <summary>
    /// Sends either notice, chosen by code. The field order must match what DataReceived reads. The
    /// stream starts at 200 bytes and grows for longer names.
    /// </summary>
    private void NotifyChangeScriptExecuted(byte code, int scriptId, string scriptName)
    {
        using var stream = new MemoryStream(200);
        var writer = new BinaryWriter(stream, PrivobexLib.UTF8Encoding);
        writer.Write(scriptId);
        writer.Write(scriptName);
        writer.Write(code);
        writer.Flush();
        Post(stream.ToArray());
    }

    private void OnChangeScriptExecuting(ChangeScriptEventArgs e)
    {
        this.ChangeScriptExecuting?.Invoke(this, e);
    }

    private void OnChangeScriptExecuted(ChangeScriptEventArgs e)
    {
        this.ChangeScriptExecuted?.Invoke(this, e);
    }

    public sealed class ScriptResult
    {
        public int ScriptId { get; set; }
        public bool Succeeded { get; set; }
        public string Log { get; set; }
    }

    /// <summary>
    /// Carries one script to the remote side. Script_Id is the value matched against the ids the
    /// database reports as already run.
    /// </summary>
    public sealed class ChangeScript2
    {
        public int Script_Id { get; set; }
        public string Script_Name { get; set; }
        public string Script_Text { get; set; }
        public long Numeric_Release_Number { get; set; }
        public Guid Script_Guid { get; set; }
    }
}
