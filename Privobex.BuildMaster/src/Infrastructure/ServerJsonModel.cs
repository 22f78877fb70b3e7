/*
 * Maps a server record to a JSON model of its agent settings and back to agent configuration XML.
 * The full constructor copies the record's fields and then calls SetAgentProperties, which reads
 * the stored agent XML and fills the per-type fields. GetAgentXml goes the other way, building an
 * agent object for ServerType and serializing it. ValidateForImport and SetDefaultAgentConfig
 * prepare an incoming model before use. Equals compares the agent fields plus environments and
 * roles as unordered sets.
 */
#nullable enable
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Xml.Linq;
using Privobex.Agents;
using Privobex.BuildMaster.Data.Tables;
using Privobex.Extensibility.Agents;
using Privobex.Serialization;
using Newtonsoft.Json;

namespace Privobex.BuildMaster.Infrastructure;
using Servers = Privobex.BuildMaster.Data.Tables.Servers; // the product namespace Servers hides the type
using Variables = Privobex.BuildMaster.Data.Tables.Variables; // the product namespace Variables hides the type

public sealed class ServerJsonModel : InfrastructureModelBase, IEquatable<ServerJsonModel>
{
    /// <summary>
    /// DefaultValueHandling.Ignore leaves a property out of the written JSON when its value is
    /// null; environments and roles lack it, so they are written even when null.
    /// </summary>
    [JsonProperty("active", DefaultValueHandling = DefaultValueHandling.Ignore)]
    public bool? Active { get; set; }
    [JsonProperty("environments")]
    public string[]? Environments { get; set; }
    [JsonProperty("roles")]
    public string[]? Roles { get; set; }
    [JsonProperty("operatingSystem", DefaultValueHandling = DefaultValueHandling.Ignore)]
    public string? OperatingSystem { get; set; }
    [JsonProperty("serverType", DefaultValueHandling = DefaultValueHandling.Ignore)]
    public string? ServerType { get; set; }
    [JsonProperty("agentType", DefaultValueHandling = DefaultValueHandling.Ignore)]
    public string? AgentType { get; set; }
    [JsonProperty("agentVersion", DefaultValueHandling = DefaultValueHandling.Ignore)]
    public string? AgentVersion { get; set; }
    [JsonProperty("hostName", DefaultValueHandling = DefaultValueHandling.Ignore)]
    public string? HostName { get; set; }
    [JsonProperty("port", DefaultValueHandling = DefaultValueHandling.Ignore)]
    public int? Port { get; set; }
    [JsonProperty("encryptionType", DefaultValueHandling = DefaultValueHandling.Ignore)]
    public string? EncryptionType { get; set; }
    [JsonProperty("encryptionKey", DefaultValueHandling = DefaultValueHandling.Ignore)]
    public string? EncryptionKey { get; set; }
    [JsonProperty("requireSsl", DefaultValueHandling = DefaultValueHandling.Ignore)]
    public bool? RequireSSL { get; set; }
    [JsonProperty("uniqueId", DefaultValueHandling = DefaultValueHandling.Ignore)]
    public string? UniqueId { get; set; }
    [JsonProperty("allowedIPAddresses", DefaultValueHandling = DefaultValueHandling.Ignore)]
    public string[]? AllowedIPAddresses { get; set; }
    [JsonProperty("credentialsType", DefaultValueHandling = DefaultValueHandling.Ignore)]
    public string? CredentialsType { get; set; }
    [JsonProperty("credentialsName", DefaultValueHandling = DefaultValueHandling.Ignore)]
    public string? CredentialsName { get; set; }
    [JsonProperty("drift", DefaultValueHandling = DefaultValueHandling.Ignore)]
    public string? Drift { get; set; }
    [JsonProperty("tempPath", DefaultValueHandling = DefaultValueHandling.Ignore)]
    public string? TempPath { get; set; }
    [JsonProperty("wsManUrl", DefaultValueHandling = DefaultValueHandling.Ignore)]
    public string? WSManUrl { get; set; }

    /// <summary>
    /// The agent kind is chosen by the root element name of the stored XML, not by the runtime type
    /// of the deserialized object; dynamic binds each member access at run time, so a renamed agent
    /// property fails only when its branch runs.
    /// </summary>
    private void SetAgentProperties(Servers server)
    {
        string? configXml = server.Agent_Configuration;
        // ToString(1) keeps only the major component, so a stored "5.3.2" becomes "5"; a null or
        // unparsable version gives null.
        this.AgentVersion = Version.TryParse(server.Agent_Version, out var v) ? v.ToString(1) : null;
        this.AgentType = server.AgentName.Value;

        dynamic agent = Persistence.DeserializeFromPersistedObjectXml<Agent>(configXml, true);
        using (agent)
        {
            XName rootElementName = XDocument.Parse(configXml!).Root!.Name;
            if (rootElementName == "Privobex.BuildMaster.Extensibility.Agents.TcpAgent")
            {
                this.ServerType = "windows";
                this.HostName = agent.HostName;
                this.Port = agent.Port;
                // A key wins over SslRequired, so an agent that has both is reported as "aes" and
                // RequireSSL stays null.
                if (agent.EncryptionKey != null)
                {
                    this.EncryptionType = "aes";
                    // Each byte becomes two uppercase hex digits, so the bytes 0x0A and 0xFF
                    // become "0AFF".
                    this.EncryptionKey = string.Join(string.Empty, ((byte[])agent.EncryptionKey).Select(b => b.ToString("X2")));
                }
                else if (agent.SslRequired)
                {
                    this.EncryptionType = "ssl";
                    this.RequireSSL = true;
                }
                else
                {
                    this.EncryptionType = "none";
                }
            }
            else if (rootElementName == "Privobex.BuildMaster.Extensibility.Agents.Tcp.PullTcpAgent")
            {
                this.ServerType = "pull";
                this.AllowedIPAddresses = agent.AllowedIPAddresses == null ? null : ((System.Collections.Generic.IEnumerable<string>)agent.AllowedIPAddresses)?.ToArray();
                if (agent.UniqueId != null)
                    this.UniqueId = Convert.ToBase64String(agent.UniqueId);
            }
            else if (rootElementName == "Privobex.BuildMaster.Extensibility.Agents.Ssh.SshAgent")
            {
                this.ServerType = "ssh";
                this.HostName = agent.AgentHostName;
                this.Port = agent.Port;
                this.CredentialsType = agent.CredentialTypeName;
                this.CredentialsName = agent.CredentialName;
                this.TempPath = agent.AgentTempPath;
            }
            else if (rootElementName == "Privobex.BuildMaster.Extensibility.Agents.Local.LocalAgent")
            {
                this.ServerType = "local";
            }
            else if (rootElementName == "Privobex.BuildMaster.Extensibility.Agents.PowerShell.PowerShellAgent")
            {
                this.ServerType = "powershell";
                this.CredentialsName = agent.CredentialName;
                this.TempPath = agent.TempPath;
                this.WSManUrl = agent.WSManUrl;
            }
            else
            {
                // Any root element not matched above rejects the whole record.
                throw new ArgumentException("Unexpected agent type.");
            }
        }
    }
    /// <summary>
    /// Builds a new agent for ServerType, which is matched case-insensitively, copies the matching
    /// model fields onto it and returns its persisted XML; fields that do not belong to that type
    /// are ignored.
    /// </summary>
    public string GetAgentXml()
    {
        string agentXml;
        if (string.Equals(this.ServerType, "windows", StringComparison.OrdinalIgnoreCase))
        {
            dynamic agent = this.CreateAgent("Privobex.BuildMaster.Extensibility.Agents.TcpAgent");
            using (agent)
            {
                agent.HostName = this.HostName;
                // A missing port is written as 0.
                agent.Port = this.Port ?? 0;
                if (string.Equals(this.EncryptionType, "aes", StringComparison.OrdinalIgnoreCase))
                {
                    // An empty key sets no key, so the agent's XML has no encryption key even
                    // though the type is "aes".
                    agent.EncryptionKey = !string.IsNullOrEmpty(this.EncryptionKey) ? AgentEndpoint.ParseEncryptionKey(this.EncryptionKey) : null;
                }
                else if (string.Equals(this.EncryptionType, "ssl", StringComparison.OrdinalIgnoreCase))
                {
                    // For "none", or any other encryption value, neither key nor SslRequired is
                    // set and the agent keeps its own defaults.
                    agent.SslRequired = this.RequireSSL ?? false;
                }
                agentXml = Persistence.SerializeToPersistedObjectXml(agent);
            }
        }
        else if (string.Equals(this.ServerType, "pull", StringComparison.OrdinalIgnoreCase))
        {
            dynamic agent = this.CreateAgent("Privobex.BuildMaster.Extensibility.Agents.Tcp.PullTcpAgent");
            using (agent)
            {
                // This hands the agent a lazy sequence over the array rather than the array
                // itself; null stays null.
                agent.AllowedIPAddresses = this.AllowedIPAddresses?.Select(s => s);
                // A value that is not valid Base64 throws FormatException here.
                agent.UniqueId = !string.IsNullOrEmpty(this.UniqueId) ? Convert.FromBase64String(this.UniqueId) : null;
                agentXml = Persistence.SerializeToPersistedObjectXml(agent);
            }
        }
        else if (string.Equals(this.ServerType, "ssh", StringComparison.OrdinalIgnoreCase))
        {
            dynamic agent = this.CreateAgent("Privobex.BuildMaster.Extensibility.Agents.Ssh.SshAgent");
            using (agent)
            {
                agent.AgentHostName = this.HostName;
                agent.Port = this.Port ?? 0;
                agent.CredentialTypeName = this.CredentialsType;
                agent.CredentialName = this.CredentialsName;
                agent.AgentTempPath = this.TempPath;
                agentXml = Persistence.SerializeToPersistedObjectXml(agent);
            }
        }
        else if (string.Equals(this.ServerType, "local", StringComparison.OrdinalIgnoreCase))
        {
            dynamic agent = this.CreateAgent("Privobex.BuildMaster.Extensibility.Agents.Local.LocalAgent");
            using (agent)
            {
                agentXml = Persistence.SerializeToPersistedObjectXml(agent);
            }
        }
        else if (string.Equals(this.ServerType, "powershell", StringComparison.OrdinalIgnoreCase))
        {
            dynamic agent = this.CreateAgent("Privobex.BuildMaster.Extensibility.Agents.PowerShell.PowerShellAgent");
            using (agent)
            {
                agent.CredentialName = this.CredentialsName;
                agent.TempPath = this.TempPath;
                agent.WSManUrl = this.WSManUrl;
                agentXml = Persistence.SerializeToPersistedObjectXml(agent);
            }
        }
        else
        {
            throw new ArgumentException("Invalid server type.");
        }

        return agentXml;
    }

    /// <summary>
    /// The name is qualified with the BuildMasterExtensions assembly; Type.GetType returns null
    /// when the type cannot be found, and Activator.CreateInstance then throws
    /// ArgumentNullException. The type needs a public parameterless constructor.
    /// </summary>
    private object CreateAgent(string agentTypeName)
    {
        return Activator.CreateInstance(Type.GetType(agentTypeName + ",BuildMasterExtensions"))!;
    }

    public ServerJsonModel()
    {
    }
    public ServerJsonModel(Servers server)
        : this(server, null, null, null)
    {
    }
    /// <summary>
    /// Null environments or roles leave the matching arrays null rather than empty; variables go to
    /// the base constructor along with the name.
    /// </summary>
    public ServerJsonModel(Servers server, IEnumerable<Environments_Extended>? environments, IEnumerable<ServerRoles_Extended>? roles, IEnumerable<Variables>? variables)
        : base(server.Server_Name, variables)
    {
        this.Id = server.Server_Id;
        this.Environments = environments != null ? environments.Select(e => e.Environment_Name!).ToArray() : null;
        this.Roles = roles != null ? roles.Select(r => r.ServerRole_Name!).ToArray() : null;
        // Drift is always set to "reportOnly" here, whatever the record holds.
        this.Drift = "reportOnly";
        this.Active = (bool)server.Active_Indicator;
        this.OperatingSystem = server.ServerInformation?.OperatingSystem;
        // Runs last because it may throw for an unknown agent type after the other fields are set.
        this.SetAgentProperties(server);
    }
    /// <summary>
    /// The field checks run only when InternalEquals returns true. UniqueId, AllowedIPAddresses,
    /// AgentType, AgentVersion, OperatingSystem and Drift play no part in the comparison.
    /// </summary>
    public static bool Equals(ServerJsonModel? server1, ServerJsonModel? server2)
    {
        if (!InternalEquals(server1, server2)) return false;

        if (server1.Active != server2.Active) return false;
        if (server1.ServerType != server2.ServerType) return false;
        if (server1.HostName != server2.HostName) return false;
        if (server1.Port != server2.Port) return false;
        if (server1.EncryptionType != server2.EncryptionType) return false;
        if (server1.EncryptionKey != server2.EncryptionKey) return false;
        if (server1.RequireSSL != server2.RequireSSL) return false;
        if (server1.CredentialsType != server2.CredentialsType) return false;
        if (server1.CredentialsName != server2.CredentialsName) return false;
        if (server1.TempPath != server2.TempPath) return false;
        if (server1.WSManUrl != server2.WSManUrl) return false;

        // A null array and an empty array count as equal because both give a count of 0.
        var environmentsCount = server1.Environments?.Length ?? 0;
        if (environmentsCount != (server2.Environments?.Length ?? 0)) return false;
        // Intersect yields distinct items with case-sensitive matching, so the order does not
        // matter: ["a","b"] equals ["b","a"]. Duplicates make the counts differ, so ["a","a"]
        // against ["a","b"] gives 1 against 2 and returns false.
        if (environmentsCount > 0 && server1.Environments!.Intersect(server2.Environments!).Count() != environmentsCount) return false;

        var rolesCount = server1.Roles?.Length ?? 0;
        if (rolesCount != (server2.Roles?.Length ?? 0)) return false;
        if (rolesCount > 0 && server1.Roles!.Intersect(server2.Roles!).Count() != rolesCount) return false;

        return true;
    }
    public bool Equals(ServerJsonModel? other)
    {
        return Equals(this, other);
    }
    public override bool Equals(object? obj)
    {
        return this.Equals(obj as ServerJsonModel);
    }
    /// <summary>
    /// Only Name feeds the hash, and a null Name hashes to 0.
    /// </summary>
    public override int GetHashCode()
    {
        return this.Name?.GetHashCode() ?? 0;
    }

    /// <summary>
    /// Runs the base checks first, then fills in null arrays and checks the type-specific fields;
    /// it changes the model as well as checking it.
    /// </summary>
    public override void ValidateForImport()
    {
        base.ValidateForImport();

        // Replacing null with empty arrays means later code reading Environments or Roles sees an
        // array.
        this.Environments ??= Array.Empty<string>();
        this.Roles ??= Array.Empty<string>();

        // A null ServerType or Drift matches no allowed value and fails, since IsAny compares null
        // to each entry.
        if (!IsAny(this.ServerType, "windows", "pull", "ssh", "local", "powershell")) throw new InvalidOperationException("Server type is not valid.");
        if (!IsAny(this.Drift, "none", "reportOnly", "manuallyRemediate", "automaticallyRemediate")) throw new InvalidOperationException("Invalid drift value.");
        if (string.Equals(this.ServerType, "windows", StringComparison.OrdinalIgnoreCase))
        {
            if (string.IsNullOrWhiteSpace(this.EncryptionType)) throw new InvalidOperationException("Missing encryption type.");
            if (!IsAny(this.EncryptionType, "aes", "ssl", "none")) throw new InvalidOperationException("Invalid encryption type.");

            if (!this.Port.HasValue) throw new InvalidOperationException("Missing port.");
            // The valid range is 1 to 65535, so 0 or 70000 is rejected.
            if (this.Port <= 0 || this.Port > ushort.MaxValue) throw new InvalidOperationException("Invalid port.");

            // The key must be present only when the encryption type is "aes"; it is not checked
            // for "ssl" or "none".
            if (string.Equals(this.EncryptionType, "aes", StringComparison.OrdinalIgnoreCase) && string.IsNullOrWhiteSpace(this.EncryptionKey)) throw new InvalidOperationException("Missing encryption key.");
        }
        else if (string.Equals(this.ServerType, "ssh", StringComparison.OrdinalIgnoreCase))
        {
            if (!this.Port.HasValue) throw new InvalidOperationException("Missing port.");
            if (this.Port <= 0 || this.Port > ushort.MaxValue) throw new InvalidOperationException("Invalid port.");

            if (string.IsNullOrWhiteSpace(this.CredentialsName)) throw new InvalidOperationException("Missing credentials name.");
        }
        else if (string.Equals(this.ServerType, "powershell"))
        {
            if (string.IsNullOrEmpty(this.TempPath)) throw new InvalidOperationException("Missing temp path.");
        }
        else if (string.Equals(this.ServerType, "pull"))
        {
            if (string.IsNullOrEmpty(this.UniqueId)) throw new InvalidOperationException("Missing unique id.");
        }
    }

    /// <summary>
    /// Copies a value from the existing model only where this model's value is null, so values
    /// given in the incoming JSON are kept. Environments, Roles, Drift, Active, UniqueId and
    /// AllowedIPAddresses are not copied.
    /// </summary>
    public void SetDefaultAgentConfig(ServerJsonModel existing)
    {
        this.ServerType ??= existing.ServerType;
        this.HostName ??= existing.HostName;
        this.AgentVersion ??= existing.AgentVersion;
        this.AgentType ??= existing.AgentType;

        this.Port ??= existing.Port;
        this.EncryptionType ??= existing.EncryptionType;
        this.EncryptionKey ??= existing.EncryptionKey;
        this.RequireSSL ??= existing.RequireSSL;
        this.CredentialsType ??= existing.CredentialsType;
        this.CredentialsName ??= existing.CredentialsName;
        this.TempPath ??= existing.TempPath;
        this.WSManUrl ??= existing.WSManUrl;
    }

    /// <summary>
    /// Compares ordinally and ignores case, so "Windows" matches "windows"; it returns false when
    /// validValues is empty.
    /// </summary>
    private static bool IsAny(string? value, params string[] validValues)
    {
        foreach (var v in validValues)
        {
            if (string.Equals(value, v, StringComparison.OrdinalIgnoreCase))
                return true;
        }

        return false;
    }
}
