/*
 * Base class for setup template settings, holding a name, a purpose and an optional flag. Its
 * Json.NET converter only reads: it picks the concrete subclass by finding that subclass's marking
 * property in the JSON object, creates an instance and fills it through the serializer. Because
 * CanWrite is false, writing falls back to Json.NET's normal serialization, so WriteJson is not
 * reached through this converter.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Reflection;
using Privobex.Serialization;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace Privobex.BuildMaster.SetupTemplates
{
    [SlimSerializable]
    [JsonConverter(typeof(SetupTemplateSetting.Converter))]
    public abstract class SetupTemplateSetting
    {
        [Persistent]
        public string SettingName { get; set; }
        [Persistent]
        public string SettingPurpose { get; set; }
        [Persistent]
        [DefaultValue(false)]
        public bool Optional { get; set; }

        private sealed class Converter : JsonConverter<SetupTemplateSetting>
        {
            /// <summary>
            /// Built once, on first use: for every subclass of SetupTemplateSetting in this
            /// assembly, it takes the first property that reflection returns and uses it as the key
            /// marking that subclass.
            /// </summary>
            private static readonly Lazy<List<PropertyInfo>> identifyingProperties = new Lazy<List<PropertyInfo>>(() => typeof(SetupTemplateSetting).Assembly
                .GetTypes()
                .Where(typ => typ.IsSubclassOf(typeof(SetupTemplateSetting)))
                .Select(typ => typ.GetProperties().First())
                .ToList());

            public override bool CanRead => true;
            public override bool CanWrite => false;

            public override SetupTemplateSetting ReadJson(JsonReader reader, Type objectType, SetupTemplateSetting existingValue, bool hasExistingValue, JsonSerializer serializer)
            {
                if (reader.TokenType != JsonToken.StartObject)
                    return null;

                var obj = JObject.Load(reader);

                SetupTemplateSetting setting = null;

                foreach (var prop in identifyingProperties.Value)
                {
                    // Matching ignores case, and the first subclass in the list whose property is
                    // present wins.
                    if (obj.Property(prop.Name, StringComparison.OrdinalIgnoreCase) != null)
                    {
                        setting = (SetupTemplateSetting)Activator.CreateInstance(prop.DeclaringType);
                        break;
                    }
                }

                // An object that matches no subclass gives null, so that setting is read as null.
                if (setting == null)
                    return null;

                serializer.Populate(obj.CreateReader(), setting);
                return setting;
            }

            public override void WriteJson(JsonWriter writer, SetupTemplateSetting value, JsonSerializer serializer) => throw new InvalidOperationException();
        }
    }
}
