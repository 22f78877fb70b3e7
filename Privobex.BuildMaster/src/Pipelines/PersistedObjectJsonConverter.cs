/*
 * Converts extensible objects to and from JSON by wrapping each one's persisted-object XML in a
 * single-property JSON object, and handles IList<T> as a JSON array of those wrappers. Reading and
 * writing both go through the private helpers, which call Persistence to turn the XML string into
 * the object or back.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using Privobex.BuildMaster.Extensibility;
using Privobex.BuildMaster.Extensibility.Agents;
using Privobex.Serialization;
using Newtonsoft.Json;

namespace Privobex.BuildMaster.Pipelines;

internal class PersistedObjectJsonConverter : JsonConverter
{
    public override bool CanConvert(Type objectType) => ExtensionsManager.IsExtensibleType(objectType);

    public override object? ReadJson(JsonReader reader, Type objectType, object? existingValue, JsonSerializer serializer)
    {
        // Only a generic type whose definition is exactly IList<> takes the array path; any other
        // declared type is read as a single wrapper.
        if (objectType.IsGenericType && objectType.GetGenericTypeDefinition() == typeof(IList<>))
        {
            if (reader.TokenType == JsonToken.Null)
                return null;
            if (reader.TokenType != JsonToken.StartArray)
                throw new InvalidOperationException("StartArray expected.");

            // A List<T> of the declared element type is built, so the result can be assigned to
            // the IList<T> member.
            var list = (IList)Activator.CreateInstance(typeof(List<>).MakeGenericType(objectType.GenericTypeArguments[0]))!;

            // Each Read moves to the next element's first token, and the helper leaves the reader
            // on that element's EndObject (or on its Null token), so the following Read reaches
            // the next element or EndArray.
            while (reader.Read())
            {
                if (reader.TokenType == JsonToken.EndArray)
                    break;
                list.Add(this.ReadPersistedObjectXml(reader));
            }
            return list;
        }
        else
        {
            return this.ReadPersistedObjectXml(reader);
        }
    }

    public override void WriteJson(JsonWriter writer, object? value, JsonSerializer serializer)
    {
        // Any enumerable value is written as a JSON array, with one wrapper object per item.
        if (value is IEnumerable enumeration)
        {
            writer.WriteStartArray();
            foreach (var pers in enumeration)
            {
                this.WritePeristedObject(writer, pers);
            }
            writer.WriteEndArray();
        }
        else
        {
            this.WritePeristedObject(writer, value!);
        }
    }

    private object? ReadPersistedObjectXml(JsonReader reader)
    {
        if (reader.TokenType == JsonToken.Null)
            return null;
        if (reader.TokenType != JsonToken.StartObject)
            throw new InvalidOperationException("StartObject expected.");

        reader.Read(); // enter object
        if (reader.TokenType != JsonToken.PropertyName && !string.Equals(reader.Value?.ToString(), "persistedObject", StringComparison.OrdinalIgnoreCase))
            throw new InvalidOperationException("Expected \"persistedObject\" property.");

        // ReadAsString advances to the property's value and returns it as a string, which holds
        // the XML text.
        var xml = reader.ReadAsString();

        // One more Read must land on EndObject, so a wrapper that has any extra property is
        // rejected.
        reader.Read(); // exit object
        if (reader.TokenType != JsonToken.EndObject)
            throw new InvalidOperationException("EndObject expected.");

        return Persistence.DeserializeFromPersistedObjectXml(xml);
    }

    private void WritePeristedObject(JsonWriter writer, object value)
    {
        writer.WriteStartObject();
        writer.WritePropertyName("persistedObject");
        // The whole object is stored as one XML string value, giving the shape {"persistedObject":
        // "..."}.
        writer.WriteValue(Persistence.SerializeToPersistedObjectXml(value));
        writer.WriteEndObject();
    }
}
