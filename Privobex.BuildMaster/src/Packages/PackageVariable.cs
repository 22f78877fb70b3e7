/*
 * Reads a package variable from a JSON token in one of three forms. A null or absent token yields
 * a required variable with no value. An object carrying any of the value, type, required,
 * sensitive or description properties is read as a full definition. Any other token becomes the
 * value itself through Convert.
 */
using Privobex.ExecutionEngine;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace Privobex.BuildMaster.Packages;

public sealed partial class PackageVariable
{
    private sealed class FullVariableJson
    {
        [JsonProperty("value")]
        public object? Value { get; set; }
        [JsonProperty("description")]
        public string? Description { get; set; }
        [JsonProperty("required")]
        public bool Required { get; set; }
        [JsonProperty("sensitive")]
        public bool Sensitive { get; set; }
        [JsonProperty("type")]
        public PackageVariableType? Type { get; set; }
    }

    public PackageVariable(JToken token)
    {
        // Both a missing token and an explicit JSON null take this path, leaving Value null and
        // Type at its default.
        if (token == null || token.Type == JTokenType.Null)
        {
            this.Required = true;
            return;
        }

        if (token.Type == JTokenType.Object)
        {
            var obj = (JObject)token;
            var vt = obj.Property("value")?.Value;
            var tt = obj.Property("type")?.Value;
            var rt = obj.Property("required")?.Value;
            var st = obj.Property("sensitive")?.Value;
            var dt = obj.Property("description")?.Value;
            // A single one of these keys is enough. For example, {"a":1} has none, so it falls
            // through and the whole object becomes the Value.
            if (vt != null || tt != null || rt != null || st != null || dt != null)
            {
                // A "value" of JSON null leaves Value null rather than converting it.
                if (vt != null && vt.Type != JTokenType.Null)
                    this.Value = Convert(vt);

                this.Description = dt?.ToObject<string>();
                // Required and Sensitive default to false when absent; Type keeps its default
                // when no type token is given.
                if (tt != null && tt.Type != JTokenType.Null)
                    this.Type = tt.ToObject<PackageVariableType>();
                this.Required = rt?.ToObject<bool>() ?? false;
                this.Sensitive = st?.ToObject<bool>() ?? false;
                return;
            }
        }

        // Reached for scalars, arrays and objects without any definition key.
        this.Value = Convert(token);
    }

    public RuntimeValue? Value { get; }
    public string? Description { get; }
    public bool Required { get; }
    public bool Sensitive { get; }
    public PackageVariableType Type { get; }
}
