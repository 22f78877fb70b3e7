using System.Globalization;
using Privobex.ExecutionEngine;
using Newtonsoft.Json.Linq;

namespace Privobex.BuildMaster.Packages;

public sealed partial class PackageVariable
{
    /// <summary>
    /// A JSON value as a runtime value: arrays become vectors, objects maps, null an empty string,
    /// and any other value its text (invariant culture; booleans "true"/"false").
    /// </summary>
    private static RuntimeValue Convert(JToken token) => token.Type switch
    {
        JTokenType.Array => new RuntimeValue(token.Children().Select(Convert).ToList()),
        JTokenType.Object => new RuntimeValue(((JObject)token).Properties().Select(p => new KeyValuePair<string, RuntimeValue>(p.Name, Convert(p.Value))).ToList()),
        JTokenType.Null or JTokenType.Undefined => new RuntimeValue(string.Empty),
        JTokenType.Boolean => new RuntimeValue((bool)token),
        _ => new RuntimeValue(System.Convert.ToString(((JValue)token).Value, CultureInfo.InvariantCulture))
    };
}
