/*
 * Serializable description of an application template: its name, description and group, package
 * numbering scheme, whether several packages may be active, variables, release templates and
 * database connections.
 */
using System.Collections.Generic;
using Privobex.Extensibility.DatabaseConnections;
using Privobex.Serialization;
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;

namespace Privobex.BuildMaster.Applications
{
    [SlimSerializable]
    public sealed class ApplicationTemplate
    {
        public string Name { get; set; }
        public string Description { get; set; }
        public string GroupName { get; set; }
        /// <summary>
        /// In JSON the scheme is written as its enum member name rather than its number.
        /// </summary>
        [JsonConverter(typeof(StringEnumConverter))]
        public PackageNumberScheme PackageNumberScheme { get; set; }
        public bool MultipleActivePackages { get; set; }
        public IDictionary<string, string> Variables { get; set; }
        public IList<ReleaseTemplate> ReleaseTemplates { get; set; }
        public IList<DatabaseConnection> DatabaseConnections { get; set; }
    }
}
