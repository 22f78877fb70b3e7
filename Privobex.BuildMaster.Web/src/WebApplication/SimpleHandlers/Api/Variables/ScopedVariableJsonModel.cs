/*
 * Describes one scoped variable as read from JSON, with the scope given by server, role,
 * environment, application and application-group names rather than ids. Equality compares the name
 * and each scope name case-insensitively but ignores value and sensitivity, so two entries for one
 * variable and scope with different values compare equal.
 */
using System;
using Newtonsoft.Json;

namespace Privobex.BuildMaster.Web.WebApplication.SimpleHandlers.Api.Variables
{
    internal sealed class ScopedVariableJsonModel : IEquatable<ScopedVariableJsonModel>
    {
        /// <summary>
        /// Required.Always makes Json.NET throw when name or value is missing or null; sensitive
        /// defaults to false when absent.
        /// </summary>
        [JsonProperty("name", Required = Required.Always)]
        public string Name { get; set; }
        [JsonProperty("value", Required = Required.Always)]
        public string Value { get; set; }
        [JsonProperty("sensitive")]
        public bool Sensitive { get; set; }
        [JsonProperty("server")]
        public string Server { get; set; }
        [JsonProperty("role")]
        public string ServerRole { get; set; }
        [JsonProperty("environment")]
        public string Environment { get; set; }
        [JsonProperty("application")]
        public string Application { get; set; }
        [JsonProperty("application-group")]
        public string ApplicationGroup { get; set; }

        public static bool Equals(ScopedVariableJsonModel left, ScopedVariableJsonModel right)
        {
            if (ReferenceEquals(left, right))
                return true;
            else if (left == null || right == null)
                return false;

            // Two missing scopes compare equal, but a missing scope and an empty string do not.
            return string.Equals(left.Name, right.Name, StringComparison.OrdinalIgnoreCase)
                && string.Equals(left.Server, right.Server, StringComparison.OrdinalIgnoreCase)
                && string.Equals(left.ServerRole, right.ServerRole, StringComparison.OrdinalIgnoreCase)
                && string.Equals(left.Environment, right.Environment, StringComparison.OrdinalIgnoreCase)
                && string.Equals(left.Application, right.Application, StringComparison.OrdinalIgnoreCase)
                && string.Equals(left.ApplicationGroup, right.ApplicationGroup, StringComparison.OrdinalIgnoreCase);
        }

        public bool Equals(ScopedVariableJsonModel other) => Equals(this, other);
        public override bool Equals(object obj) => this.Equals(obj as ScopedVariableJsonModel);
        public override int GetHashCode() => StringComparer.OrdinalIgnoreCase.GetHashCode(this.Name ?? string.Empty);
    }
}
