/*
 * Describes a setup template (title, description, required extensions, a list of settings and a
 * configuration) and moves it between JSON and a persisted XML form. CreateFromJson and ToJson use
 * Json.NET: RequiredExtension.ArrayConverter handles the extension list, and the settings
 * converter picks each setting's subclass. TryCreate and TryCreateFromName load the XML stored in
 * a database row. When older persisted data carries only the string list RequiredExtensions, the
 * missing-property handler turns it into ExtensionsRequired.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml.Linq;
using System.Xml.Serialization;
using Privobex.BuildMaster.Data;
using Privobex.BuildMaster.Web;
using Privobex.IO;
using Privobex.Serialization;
using Newtonsoft.Json;

namespace Privobex.BuildMaster.SetupTemplates
{
    [PersistFrom("Privobex.BuildMaster.SetupTemplates.SetupTemplate,ApplicationTemplates")]
    [PersistFrom("Privobex.BuildMaster.Web.Controls.Applications.ApplicationConfiguration+TemplateConfiguration,BuildMasterEnterprise")]
    public sealed class SetupTemplate : IMissingPersistentPropertyHandler
    {
        [Persistent]
        public string Title { get; set; }
        [Persistent]
        public string Description { get; set; }
        [Persistent]
        [Obsolete("DEPRECATED Only used for application templates version 1.5 and lower, 1.6+ should use RequiredExtensionsSDK19 instead")]
        public string[] RequiredExtensions { get; set; }
        [Persistent]
        [JsonConverter(typeof(RequiredExtension.ArrayConverter))]
        public RequiredExtension[] ExtensionsRequired { get; set; }
        [Persistent]
        public IList<SetupTemplateSetting> Settings { get; set; } = new List<SetupTemplateSetting>();
        [Persistent]
        public ApplicationConfigurationTemplate Configuration { get; set; }
        [Persistent]
        public string NextStepsTitle { get; set; }

        public static SetupTemplate CreateFromJson(string json)
        {
            return JsonConvert.DeserializeObject<SetupTemplate>(json);
        }
        public string ToJson()
        {
            // Nulls and default values are left out, so null strings and false booleans such as
            // Optional are not written; reading the JSON back leaves those members at their
            // defaults.
            return JsonConvert.SerializeObject(this, Formatting.Indented, new JsonSerializerSettings { NullValueHandling = NullValueHandling.Ignore, DefaultValueHandling = DefaultValueHandling.Ignore });
        }

        public static SetupTemplate TryCreate(Data.Tables.SetupTemplates info)
        {
            // The success flag is ignored, so the caller gets whatever the out parameter holds,
            // and a failed read shows only through the returned value.
            Persistence.TryDeserializeFromPersistedObjectXml<SetupTemplate>(info.SetupTemplate_Configuration, out var template, includeDebugInfo: false);
            return template;
        }
        public static SetupTemplate TryCreateFromName(string setupTemplateName)
        {
            return TryCreate(DB.SetupTemplates_GetSetupTemplateByName(setupTemplateName));
        }
        void IMissingPersistentPropertyHandler.OnDeserializedMissingProperties(IReadOnlyDictionary<string, string> missingProperties)
        {
            // Runs for persisted data that still has the obsolete RequiredExtensions element. Each
            // child element's text becomes a RequiredExtension name with no version bounds, so a
            // list whose children hold "A" and "B" gives two extensions, named A and B.
            if (missingProperties.TryGetValue(nameof(RequiredExtensions), out var compatXml))
            {
                this.ExtensionsRequired = XElement.Parse(compatXml).Elements().Select(e => new RequiredExtension { Name = e.Value }).ToArray();
            }
        }
    }

    public sealed class RequiredExtension
    {
        [Persistent]
        public string Name { get; set; }
        [Persistent]
        public string MinBuildMasterVersion { get; set; }
        [Persistent]
        public string MaxBuildMasterVersion { get; set; }

        /// <summary>
        /// The minimum bound is inclusive, the maximum is exclusive, and a null bound is not
        /// checked. With Min "6.1" and Max "7.0", versions 6.1 and 6.9 pass while 6.0 and 7.0 fail.
        /// A non-null bound that Version.Parse rejects throws.
        /// </summary>
        public bool VersionInRange(Version version)
        {
            if (this.MaxBuildMasterVersion != null && Version.Parse(this.MaxBuildMasterVersion) <= version)
                return false;

            if (this.MinBuildMasterVersion != null && Version.Parse(this.MinBuildMasterVersion) > version)
                return false;

            return true;
        }

        internal sealed class ArrayConverter : JsonConverter<RequiredExtension[]>
        {
            public override RequiredExtension[] ReadJson(JsonReader reader, Type objectType, RequiredExtension[] existingValue, bool hasExistingValue, JsonSerializer serializer)
            {
                var set = new List<RequiredExtension>();
                // Any starting token other than an array start yields an empty array.
                if (reader.TokenType == JsonToken.StartArray)
                {
                    while (reader.Read() && reader.TokenType != JsonToken.EndArray)
                    {
                        // A bare string becomes a name-only extension and an object is read in
                        // full; any other token stops the loop, and the items gathered so far are
                        // returned.
                        if (reader.Value is string name)
                            set.Add(new RequiredExtension { Name = name });
                        else if (reader.TokenType == JsonToken.StartObject)
                            set.Add(Newtonsoft.Json.Linq.JObject.Load(reader).ToObject<RequiredExtension>());
                        else
                            break;
                    }
                }

                return set.ToArray();
            }
            public override void WriteJson(JsonWriter writer, RequiredExtension[] value, JsonSerializer serializer)
            {
                writer.WriteStartArray();
                foreach (var ext in value)
                {
                    // Mirrors ReadJson: an extension with neither bound is written as a bare name
                    // and any other as a full object, so ["A",
                    // {"Name":"B","MinBuildMasterVersion":"6.1"}] reads back as it was written.
                    if (string.IsNullOrEmpty(ext.MinBuildMasterVersion) && string.IsNullOrEmpty(ext.MaxBuildMasterVersion))
                        writer.WriteValue(ext.Name);
                    else
                        serializer.Serialize(writer, ext);
                }
                writer.WriteEndArray();
            }
        }
    }
}
