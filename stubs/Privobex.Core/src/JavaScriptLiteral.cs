// Replacement for the maker's core library: only the members this product calls.
using Newtonsoft.Json;

namespace Privobex;

/// <summary>Script text written into JSON without quotes (e.g. a function).</summary>
[JsonConverter(typeof(JavaScriptLiteralConverter))]
public sealed class JavaScriptLiteral
{
    public JavaScriptLiteral(string script) => this.Script = script;

    public string Script { get; }

    public override string ToString() => this.Script;

    private sealed class JavaScriptLiteralConverter : JsonConverter
    {
        public override bool CanConvert(Type objectType) => objectType == typeof(JavaScriptLiteral);
        public override object ReadJson(JsonReader reader, Type objectType, object existingValue, JsonSerializer serializer) => throw new NotSupportedException();
        public override void WriteJson(JsonWriter writer, object value, JsonSerializer serializer) => writer.WriteRawValue(((JavaScriptLiteral)value).Script);
    }
}
