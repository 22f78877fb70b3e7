/*
 * Turns infrastructure database rows (a server role, its variables and its server names) into
 * JSON-serializable models, checks imported models, and compares models for equivalence. The base
 * class holds the name and the variable dictionary that every model shares. The role model adds
 * arrays of server and dependency names. Equality first compares name and variables in the base,
 * then compares server names without regard to order.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Privobex.BuildMaster.Data.Tables;
using Newtonsoft.Json;

namespace Privobex.BuildMaster.Infrastructure;
using Variables = Privobex.BuildMaster.Data.Tables.Variables; // the product namespace Variables hides the type
using Servers = Privobex.BuildMaster.Data.Tables.Servers; // the product namespace Servers hides the type

public abstract class InfrastructureModelBase
{
    internal InfrastructureModelBase()
    {
    }
    internal InfrastructureModelBase(string name, IEnumerable<Variables> variables)
    {
        this.Name = name;
        // ToDictionary throws if two rows share a Variable_Name; a null sequence leaves Variables
        // null.
        this.Variables = variables?.ToDictionary(v => v.Variable_Name, v => new VariableValueJsonModel(v));
    }

    [JsonIgnore]
    public int Id { get; set; }
    [JsonProperty("name", DefaultValueHandling = DefaultValueHandling.Ignore)]
    public string Name { get; set; }
    [JsonProperty("variables", DefaultValueHandling = DefaultValueHandling.Ignore)]
    public Dictionary<string, VariableValueJsonModel> Variables { get; set; }

    public virtual void ValidateForImport()
    {
        if (string.IsNullOrWhiteSpace(this.Name))
            throw new InvalidOperationException("Missing name property.");
        if (!Privobex.ExecutionEngine.RuntimeVariableName.IsLegalVariableName(this.Name))
            throw new InvalidOperationException("Invalid characters in name: " + this.Name);

        // Replacing null with an empty dictionary lets the loop run, and a model that passes
        // validation never has null Variables.
        if (this.Variables == null)
            this.Variables = [];

        foreach (var pair in this.Variables)
        {
            if (!Privobex.ExecutionEngine.RuntimeVariableName.IsLegalVariableName(pair.Key))
                throw new InvalidOperationException("Invalid variable name: " + pair.Key);
            try
            {
                // The parse result is discarded, so this only checks that the value parses; any
                // failure is rethrown with the variable name and value attached.
                Privobex.ExecutionEngine.Variables.ProcessedString.Parse(pair.Value.Value);
            }
            catch (Exception ex)
            {
                throw new InvalidOperationException($"Invalid variable value for {pair.Key}={pair.Value.Value}: {ex.Message}", ex);
            }
        }
    }

    internal static bool InternalEquals(InfrastructureModelBase value1, InfrastructureModelBase value2)
    {
        if (ReferenceEquals(value1, value2))
            return true;
        else if (value1 == null || value2 == null)
            return false;

        if (value1.Name != value2.Name)
            return false;

        // A null dictionary and an empty one both count as 0, so they compare equal.
        var count1 = value1.Variables?.Count ?? 0;
        var count2 = value2.Variables?.Count ?? 0;
        if (count1 != count2)
            return false;

        if (count1 > 0)
        {
            foreach (var pair in value1.Variables)
            {
                // Counts match and keys are unique, so finding each key of value1 in value2 with
                // an equal value proves the dictionaries match; value2.Variables cannot be null
                // here because count2 equals count1, which is above 0.
                if (!value2.Variables.TryGetValue(pair.Key, out var value))
                    return false;
                if (!pair.Value.Equals(value))
                    return false;
            }
        }

        return true;
    }

    /// <summary>
    /// Order is ignored: {"a","b"} matches {"b","a"}. Only membership in array2 is checked, so
    /// {"a","a"} also matches {"a","b"}.
    /// </summary>
    internal static bool AreEquivalent<T>(T[] array1, T[] array2)
        where T : IEquatable<T>
    {
        var count1 = array1?.Length ?? 0;
        var count2 = array2?.Length ?? 0;
        if (count1 != count2)
            return false;

        if (count1 > 0)
        {
            foreach (var item in array1)
            {
                if (Array.IndexOf(array2, item) < 0)
                    return false;
            }
        }

        return true;
    }
}

public sealed class RoleJsonModel : InfrastructureModelBase, IEquatable<RoleJsonModel>
{
    public RoleJsonModel()
    {
    }
    public RoleJsonModel(ServerRoles_Extended role, IEnumerable<Variables> variables, IEnumerable<Servers> servers)
        : base(role.ServerRole_Name, variables)
    {
        this.Id = role.ServerRole_Id;
        // Select throws if servers is null, so callers must pass a sequence.
        this.Servers = servers.Select(s => s.Server_Name).ToArray();
    }

    [JsonProperty("servers")]
    public string[] Servers { get; set; }
    [JsonProperty("dependencies", DefaultValueHandling = DefaultValueHandling.Ignore)]
    public string[] Dependencies { get; set; }

    public static bool Equals(RoleJsonModel role1, RoleJsonModel role2)
    {
        if (InternalEquals(role1, role2))
            return AreEquivalent(role1.Servers ?? role2.Servers, role2.Servers ?? role1.Servers);
        return false;
    }

    public bool Equals(RoleJsonModel other) => Equals(this, other);
    public override bool Equals(object obj) => this.Equals(obj as RoleJsonModel);
    /// <summary>
    /// Equal models always have equal names, so hashing only Name keeps this consistent with
    /// Equals.
    /// </summary>
    public override int GetHashCode() => this.Name?.GetHashCode() ?? 0;
}
