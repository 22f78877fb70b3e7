/*
 * Converts a VariablesList to and from a JSON object whose property names are variable names and
 * whose values are a string (scalar), an array (vector) or an object (map). ReadJson walks the
 * object's properties, and for each one SetValue reads the next token and picks the variable's
 * kind from it. SetArrayValue and SetMapValue consume tokens up to their matching end token, so
 * the outer loop resumes at the next property name. WriteJson rebuilds the same shape from each
 * variable's Type.
 */
using System;
using System.Collections.Generic;
using Privobex.ExecutionEngine;
using Newtonsoft.Json;

namespace Privobex.BuildMaster.Pipelines
{
    internal class VariablesListJsonConverter : JsonConverter
    {
        /// <summary>
        /// Matches the exact type only, so a subclass or an interface type is not handled by this
        /// converter.
        /// </summary>
        public override bool CanConvert(Type objectType)
        {
            return objectType == typeof(VariablesList);
        }

        public override object ReadJson(JsonReader reader, Type objectType, object existingValue, JsonSerializer serializer)
        {
            // A JSON null gives a null list, not an empty one.
            if (reader.TokenType == JsonToken.Null)
                return null;

            if (reader.TokenType != JsonToken.StartObject)
                throw new InvalidOperationException("StartObject expected.");

            var vars = new VariablesList();
            while (reader.Read())
            {
                if (reader.TokenType == JsonToken.EndObject)
                    break;

                // Each property name starts one variable, for example {"a":"1","b":["x","y"]}
                // yields a scalar "a" and a two-item vector "b"; tokens other than property names
                // are skipped.
                if (reader.TokenType == JsonToken.PropertyName)
                {
                    var v = new JsonVariable();
                    v.Name = reader.Value.ToString();
                    SetValue(reader, v);
                    vars.Variables.Add(v);
                }
            }

            return vars;
        }

        private void SetValue(JsonReader reader, JsonVariable variable)
        {
            // Moves from the property name onto its value token; numbers, booleans and null fall
            // through to the exception.
            reader.Read();
            if (reader.TokenType == JsonToken.String)
            {
                variable.Type = RuntimeValueType.Scalar;
                variable.ScalarValue = reader.Value.ToString();
            }
            else if (reader.TokenType == JsonToken.StartArray)
            {
                SetArrayValue(reader, variable);
            }
            else if (reader.TokenType == JsonToken.StartObject)
            {
                SetMapValue(reader, variable);
            }
            else
            {
                throw new InvalidOperationException("Expected variable value (object, array, or string)");
            }
        }

        private void SetMapValue(JsonReader reader, JsonVariable variable)
        {
            if (reader.TokenType != JsonToken.StartObject)
                throw new InvalidOperationException("Expected StartObject");

            var mapVals = new List<MapValue>();
            while (reader.Read())
            {
                if (reader.TokenType == JsonToken.EndObject)
                    break;

                // Each loop pass sits on a property name, and ReadAsString then advances onto its
                // value, so {"k":"v"} becomes one MapValue with Key "k" and Value "v".
                var key = reader.Value.ToString();
                var value = reader.ReadAsString();
                mapVals.Add(new MapValue { Key = key, Value = value });
            }

            variable.Type = RuntimeValueType.Map;
            variable.MapValues = mapVals;
        }

        private void SetArrayValue(JsonReader reader, JsonVariable variable)
        {
            if (reader.TokenType != JsonToken.StartArray)
                throw new InvalidOperationException("Expected StartArray");

            var strings = new List<string>();
            while (reader.Read())
            {
                if (reader.TokenType == JsonToken.EndArray)
                    break;

                // Elements are kept in order as text, for example [1,"a"] gives "1" and "a".
                strings.Add(reader.Value.ToString());
            }
            
            variable.Type = RuntimeValueType.Vector;
            variable.VectorValues = strings;
        }

        public override void WriteJson(JsonWriter writer, object value, JsonSerializer serializer)
        {
            writer.WriteStartObject();

            var vars = (VariablesList)value;
            foreach (var v in vars.Variables)
            {
                writer.WritePropertyName(v.Name);
                // The value form follows Type and mirrors the three shapes SetValue accepts, so
                // the written output reads back as the same kinds of variables.
                if (v.Type == RuntimeValueType.Scalar)
                {
                    writer.WriteValue(v.ScalarValue);
                }
                else if (v.Type == RuntimeValueType.Vector)
                {
                    writer.WriteStartArray();
                    foreach (var s in v.VectorValues)
                        writer.WriteValue(s);
                    writer.WriteEndArray();
                }
                else if (v.Type == RuntimeValueType.Map)
                {
                    writer.WriteStartObject();
                    foreach (var m in v.MapValues)
                    {
                        writer.WritePropertyName(m.Key);
                        writer.WriteValue(m.Value);
                    }
                    writer.WriteEndObject();
                }
            }
            writer.WriteEndObject();
        }
    }
}
