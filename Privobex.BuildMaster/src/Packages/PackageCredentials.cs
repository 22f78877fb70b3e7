using Privobex.ExecutionEngine;
using Newtonsoft.Json.Linq;

namespace Privobex.BuildMaster.Packages;

/// <summary>
/// Represents information parsed from a package.json file's "credentials" property.
/// </summary>
public sealed class PackageCredentials
{
    /// <summary>
    /// Missing properties leave Type, Name and Description null; Restricted is true only for an
    /// explicit JSON true.
    /// </summary>
    public PackageCredentials(JObject obj)
    {
        this.Type = (string?)obj.Property("type");
        this.Name = (string?)obj.Property("name");
        this.Description = (string?)obj.Property("description");
        this.Restricted = (bool?)obj.Property("restricted") == true;
        // Defaults always starts empty; this constructor never reads overrides from the JSON.
        this.Defaults = new Dictionary<string, RuntimeValue>();
    }

    /// <summary>
    /// Gets the credential type.
    /// </summary>
    public string? Type { get; }
    /// <summary>
    /// Gets the credential name.
    /// </summary>
    public string? Name { get; }
    /// <summary>
    /// Gets the full credential name (type::name).
    /// </summary>
    public string? FullName => this.Type + "::" + this.Name;
    /// <summary>
    /// Gets the credential description.
    /// </summary>
    public string? Description { get; }
    /// <summary>
    /// Gets whether the credential should be marked as restricted.
    /// </summary>
    public bool Restricted { get; }

    /// <summary>
    /// Gets the package's default overrides to the credential's fields.
    /// </summary>
    public IReadOnlyDictionary<string, RuntimeValue> Defaults { get; }
}
