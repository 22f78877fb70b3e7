/*
 * Carries a variable's raw value, its sensitive and evaluate-variables flags, and a type code,
 * built either from one of three variable row kinds or from a plain value. The nested converter
 * reads JSON given either as a bare string or as an object. It writes the short string form
 * whenever both flags are false, so plain values round-trip as strings. The type code is never
 * written to or read from JSON.
 */
using System.Buffers.Text;
using System.Collections.Immutable;
using System.Security.Cryptography;
using Privobex.BuildMaster.Data.Tables;
using Privobex.BuildMaster.Variables;
using Privobex.Data;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using BmDb = Privobex.BuildMaster.Data.DB;

namespace Privobex.BuildMaster.Infrastructure;

[JsonConverter(typeof(Converter))]
public struct VariableValueJsonModel : IEquatable<VariableValueJsonModel>
{
    /// <summary>
    /// Null means TypeCode is derived from Value. Instances built from the plain-value constructor
    /// or read from JSON are always in this state.
    /// </summary>
    private string? typeCode = null;

    public VariableValueJsonModel(Data.Tables.Variables variable)
    {
        // Stores the variable's unprocessed value, not any evaluated result.
        this.Value = new BuildMasterVariable(variable).UnprocessedValue;
        this.Sensitive = (bool)variable.Sensitive_Indicator;
        this.EvaluateVariables = (bool)variable.EvaluateVariables_Indicator;
        this.typeCode = variable.ValueType_Code;
    }
    public VariableValueJsonModel(ReleaseVariables variable)
    {
        this.Value = new BuildMasterVariable(variable).UnprocessedValue;
        this.Sensitive = (bool)variable.Sensitive_Indicator;
        this.EvaluateVariables = (bool)variable.EvaluateVariables_Indicator;
        this.typeCode = variable.ValueType_Code;
    }
    public VariableValueJsonModel(BuildVariables variable)
    {
        this.Value = new BuildMasterVariable(variable).UnprocessedValue;
        this.Sensitive = (bool)variable.Sensitive_Indicator;
        this.EvaluateVariables = (bool)variable.EvaluateVariables_Indicator;
        this.typeCode = variable.ValueType_Code;
    }
    public VariableValueJsonModel(string value, bool sensitive)
    {
        this.typeCode = null;
        this.Value = value;
        this.Sensitive = sensitive;
        this.EvaluateVariables = false;
    }

    public string Value { get; set; } = string.Empty;
    /// <summary>
    /// An explicit row type code wins. Otherwise the prefix decides, for example "@(a,b)" gives
    /// "V", "%(k:v)" gives "M", and "hello" gives "S".
    /// </summary>
    public string TypeCode => this.typeCode ?? (this.Value.StartsWith("@(") ? "V" : this.Value.StartsWith("%(") ? "M" : "S");
    public bool Sensitive { get; set; }
    public bool EvaluateVariables { get; set; }

    /// <summary>
    /// Only Value and Sensitive are compared. Two models that differ only in EvaluateVariables or
    /// type code are equal.
    /// </summary>
    public static bool Equals(VariableValueJsonModel variable1, VariableValueJsonModel variable2)
    {
        return variable1.Value == variable2.Value
            && variable1.Sensitive == variable2.Sensitive;
    }
    public bool Equals(VariableValueJsonModel other) => Equals(this, other);

    public sealed class Converter : JsonConverter
    {
        public override bool CanConvert(Type objectType)
        {
            return objectType == typeof(VariableValueJsonModel);
        }

        /// <summary>
        /// Accepts a JSON string, which sets only Value, or an object. For example,
        /// {"value":"x","sensitive":true} yields Value "x", Sensitive true and EvaluateVariables
        /// false.
        /// </summary>
        public override object ReadJson(JsonReader reader, Type objectType, object existingValue, JsonSerializer serializer)
        {
            var variable = new VariableValueJsonModel();

            if (reader.TokenType == JsonToken.String)
            {
                variable.Value = (string)reader.Value!;
            }
            else if (reader.TokenType == JsonToken.StartObject)
            {
                // An empty object {} fails here because the first token after the opening brace
                // must be a property name.
                if (!reader.Read() || reader.TokenType != JsonToken.PropertyName)
                    throw new JsonSerializationException("Expected string or object for variable value.");

                var valueDefinedYet = false;
                var sensitiveDefinedYet = false;
                var evaluateVariablesDefinedYet = false;

                // Each pass starts on a property name. ReadAsString or ReadAsBoolean moves to the
                // value, and the Read at the end moves to the next name or the closing brace.
                while (reader.TokenType != JsonToken.EndObject)
                {
                    if ((string)reader.Value! == "value")
                    {
                        if (valueDefinedYet)
                            throw new JsonSerializationException("Property \"value\" was specified more than once.");

                        // A JSON null value becomes an empty string.
                        variable.Value = reader.ReadAsString() ?? string.Empty;
                        valueDefinedYet = true;
                    }
                    else if ((string)reader.Value! == "sensitive")
                    {
                        if (sensitiveDefinedYet)
                            throw new JsonSerializationException("Property \"sensitive\" was specified more than once.");

                        // A null flag reads as false.
                        variable.Sensitive = reader.ReadAsBoolean() ?? false;
                        sensitiveDefinedYet = true;
                    }
                    else if ((string)reader.Value! == "evaluateVariables")
                    {
                        if (evaluateVariablesDefinedYet)
                            throw new JsonSerializationException("Property \"evaluateVariables\" was specified more than once.");

                        variable.EvaluateVariables = reader.ReadAsBoolean() ?? false;
                        evaluateVariablesDefinedYet = true;
                    }
                    else
                    {
                        // Any name other than the three known ones, including one differing only
                        // in case, is rejected.
                        throw new JsonSerializationException($"Property \"{reader.Value}\" was not expected.");
                    }

                    reader.Read();
                }

                // Flags may be left out, but value is required, so {"sensitive":true} throws.
                if (!valueDefinedYet)
                    throw new JsonSerializationException("Missing \"value\" property.");
            }
            else
            {
                // Numbers, arrays and any other token kinds are rejected.
                throw new JsonSerializationException("Expected either a string or an object for variable value.");
            }

            return variable;
        }
        public override void WriteJson(JsonWriter writer, object value, JsonSerializer serializer)
        {
            if (value is null)
            {
                writer.WriteNull();
            }
            else
            {
                var variable = (VariableValueJsonModel)value;
                // The object form always writes all three properties, even when one flag is false.
                if (variable.Sensitive || variable.EvaluateVariables)
                {
                    writer.WriteStartObject();
                    writer.WritePropertyName("value");
                    writer.WriteValue(variable.Value ?? string.Empty);
                    writer.WritePropertyName("sensitive");
                    writer.WriteValue(variable.Sensitive);
                    writer.WritePropertyName("evaluateVariables");
                    writer.WriteValue(variable.EvaluateVariables);
                    writer.WriteEndObject();
                }
                else
                {
                    writer.WriteValue(variable.Value ?? string.Empty);
                }
            }
        }
    }
}
