/*
 * Defines a step that writes raw OtterScript, and a serializer that stores a case-insensitive map
 * of names to VariableValueJsonModel as a JSON object inside an XML element's text. Deserialize
 * walks that object token by token and hands each value to VariableValueJsonModel.Converter.
 * Serialize writes the same shape through the same converter, so both directions use one format.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Xml.Linq;
using System.Xml.Serialization;
using Privobex.BuildMaster.Infrastructure;
using Privobex.Serialization;
using Newtonsoft.Json;

namespace Privobex.BuildMaster.Pipelines
{
    public sealed class CustomOtterScriptStep : PrePostScript
    {
        public CustomOtterScriptStep(string script)
        {
            this.OtterScript = script;
        }

        public string OtterScript { get; }

        public override void WriteTo(ExecutionEngine.ScriptWriter writer)
        {
            // Unlike the other steps, no "##AH:" marker is written; the script text goes out
            // unchanged.
            writer.Write(this.OtterScript);
        }

        public override Documentation.RichDescription GetDescription()
        {
            return new Documentation.RichDescription(
                "Execute OtterScript starting with: ", this.OtterScript
            );
        }
    }
}

namespace Privobex.BuildMaster.Pipelines
{
    public sealed class VariableValueJsonModelSerializer : ICustomPersistentSerializer
    {
        public object Deserialize(XElement element)
        {
            // Keys compare ignoring case, so "Env" and "ENV" share one entry and the later one
            // wins at the assignment below.
            var vars = new Dictionary<string, VariableValueJsonModel>(StringComparer.OrdinalIgnoreCase);
            using (var sr = new StringReader(element.Value))
            using (var jsonReader = new JsonTextReader(sr))
            {
                var converter = new VariableValueJsonModel.Converter();

                jsonReader.Read();
                // Empty text, or a first token that is not an object start (an array, say), yields
                // an empty map rather than an error.
                if (jsonReader.TokenType != JsonToken.StartObject)
                    return vars;

                while (jsonReader.Read())
                {
                    if (jsonReader.TokenType == JsonToken.EndObject)
                        break;

                    // Here the token is a property name; the following Read moves onto its value
                    // so the converter starts there.
                    var name = jsonReader.Value.ToString();
                    jsonReader.Read();
                    var value = (VariableValueJsonModel)converter.ReadJson(jsonReader, null, null, null);
                    vars[name] = value;
                }

                return vars;
            }
        }
        public object Serialize(object instance)
        {
            var vars = (IDictionary<string, VariableValueJsonModel>)instance;

            using (var sw = new StringWriter())
            using (var jsonWriter = new JsonTextWriter(sw))
            {
                var converter = new VariableValueJsonModel.Converter();

                jsonWriter.WriteStartObject();
                foreach (var kvp in vars)
                {
                    jsonWriter.WritePropertyName(kvp.Key);
                    converter.WriteJson(jsonWriter, kvp.Value, null);
                }
                jsonWriter.WriteEndObject();
                // Flush pushes buffered JSON into the StringWriter before its text is taken.
                jsonWriter.Flush();

                return sw.ToString();
            }
        }
    }
}
