/*
 * Repairs a server's agent when its shared config file spells the AES encryption mode in the wrong
 * letter case. The stored agent configuration is deserialized, and a check-and-fix routine runs
 * through the agent's remote method executer. Any key it returns is compared with the stored key
 * and saved to the server record. The agent service process is then killed so it restarts, and the
 * server is reconnected and rechecked to set or clear an upgrade advisory.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Threading.Tasks;
using Privobex.Agents;
using Privobex.BuildMaster.Data;
using Privobex.BuildMaster.Data.Tables;
using Privobex.Diagnostics;
using Privobex.Extensibility.Agents;
using Privobex.Serialization;

namespace Privobex.BuildMaster.Extensibility.Agents;
using Servers = Privobex.BuildMaster.Data.Tables.Servers;

public sealed class AgentFixerUpper
{
    public static async Task CheckAndRepairAgentConfigAsync(Servers server, ILogSink log)
    {
        LogSink.LogDebug(log, $"Checking {server.Server_Name} for invalid configuration...");

        // Starts as the stored XML and is replaced only if the key changes, so the reconnect loop
        // below uses whichever key the agent now expects.
        var updatedConfig = server.Agent_Configuration;
        var agent = Persistence.DeserializeFromPersistedObjectXml<TcpAgent>(server.Agent_Configuration, true);
        try
        {
            var executer = await agent.GetServiceAsync<IRemoteMethodExecuter>();
            var key = await Privobex.Agents.RemoteMethodExecuter.InvokeFuncAsync<string>(executer, CheckAndFixConfig);
            // A null or empty result means no mode was rewritten, so the advisory is removed; a
            // rewritten file with no Key element also yields null and lands there.
            if (!string.IsNullOrEmpty(key))
            {
                LogSink.LogDebug(log, "Invalid configuration corrected.");

                byte[] decoded;
                try
                {
                    // The key is held as hex text: "0A1B" decodes to two bytes, and a malformed
                    // string throws into the warning catch below.
                    decoded = Convert.FromHexString(key);
                    // Comparing first skips the database write when the file's key already matches
                    // the stored one.
                    if (!decoded.AsSpan().SequenceEqual(agent.EncryptionKey))
                    {
                        agent.EncryptionKey = decoded;
                        updatedConfig = Persistence.SerializeToPersistedObjectXml(agent);
                        DB.Servers_CreateOrUpdateServer(
                            Server_Name: server.Server_Name,
                            Agent_Configuration: Persistence.SerializeToPersistedObjectXml(agent),
                            Server_Id: server.Server_Id
                        );

                    }
                }
                catch
                {
                    LogSink.LogWarning(log, $"Encryption key for {server.Server_Name} may be invalid. Verify configuration.");
                }

                // restart the agent service
                LogSink.LogDebug(log, $"Attempting to restart Privobex Agent on {server.Server_Name}...");
                try
                {
                    // Killing the service process drops the connection this call runs over, so a
                    // closed-connection error is the normal outcome and is caught.
                    await Privobex.Agents.RemoteMethodExecuter.InvokeActionAsync(executer, TryRestartAgent);
                }
                catch (AgentConnectionException ex) when (ex.Reason == AgentConnectionError.ConnectionClosed)
                {
                    // ignore as this is expected
                }

                // give it some time to restart
                await Task.Delay(30000);

                // Up to five reconnect attempts, 5 seconds apart, after the 30-second wait; the
                // first successful round-trip returns whatever its result, and five failures end
                // the method silently.
                for (int i = 0; i < 5; i++)
                {
                    try
                    {
                        using var repaired = Persistence.DeserializeFromPersistedObjectXml<TcpAgent>(updatedConfig, true);

                        var repairedExecuter = await repaired.GetServiceAsync<IRemoteMethodExecuter>();
                        var repairedKey = await Privobex.Agents.RemoteMethodExecuter.InvokeFuncAsync<string>(repairedExecuter, CheckAndFixConfig);
                        // A non-null key here means the file still held a miscased mode after the
                        // restart, so the server is flagged for an upgrade.
                        if (repairedKey != null)
                        {
                            BuildMasterConfig.Agents.AddServerUpgradeAdvisory(server.Server_Name);
                        }
                        return;
                    }
                    catch
                    {
                        // just ignore, mostly connection errors which are expected
                    }
                    await Task.Delay(5000);
                }
            }
            else
            {
                BuildMasterConfig.Agents.RemoveServerUpgradeAdvisory(server.Server_Name);
            }
        }
        finally
        {
            agent.Dispose();
        }
    }

    /// <summary>
    /// Returns the Key element's text only when it rewrote the Mode attribute, otherwise null. For
    /// example Mode="AES" equals "Aes" ignoring case but not exactly, so it becomes "Aes", the file
    /// is saved and the key is returned; an exact "Aes" or a missing file, element or attribute
    /// returns null.
    /// </summary>
    private static string? CheckAndFixConfig()
    {
        var configPath = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData), "Privobex", "SharedConfig", "PrivobexAgent.config");
        if (File.Exists(configPath))
        {
            var xml = System.Xml.Linq.XDocument.Load(configPath);
            var config = xml.Element("PrivobexAgentConfig");
            if (config != null)
            {
                var listener = config.Element("Listener");
                if (listener != null)
                {
                    var encryption = listener.Element("Encryption");
                    if (encryption != null)
                    {
                        var mode = encryption.Attribute("Mode");
                        if (mode?.Value != null)
                        {
                            if (string.Equals(mode.Value, "Aes", StringComparison.OrdinalIgnoreCase) &&
                                !string.Equals(mode.Value, "Aes", StringComparison.Ordinal))
                            {
                                mode.Value = "Aes";
                                string key = (string)encryption.Element("Key")!;
                                xml.Save(configPath);
                                return key;
                            }

                        }
                    }
                }
            }
        }
        return null;
    }

    private static void TryRestartAgent()
    {
        // Kills every process with this name on the host that executes it; the caller then waits
        // and reconnects.
        foreach (var service in System.Diagnostics.Process.GetProcessesByName("PrivobexAgentService"))
            service.Kill();
    }
}
