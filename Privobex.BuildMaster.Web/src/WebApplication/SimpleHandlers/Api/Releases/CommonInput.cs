/*
 * Base for the inputs of release API actions. It collects known properties and "variables" from a
 * request. A variable is any name starting with '$', '@' or '%'; the prefix is stripped and keys
 * are case-insensitive. ParseAndAssignProperties walks a JSON token stream and sets properties by
 * reflection. ParseVariablesFromRequest reads the query string and form.
 * ReadJsonFromRequestContent uses the Json.NET serializer, which only parks unmatched names in
 * ExtendedProperties, so it must then call ApplyExtendedPropertiesToVariables to fill Variables.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Web;
using Privobex;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace Privobex.BuildMaster.Web.WebApplication.SimpleHandlers.Api.Releases
{
    /// <summary>
    /// Provides common parsing and reading for input parameters to release REST API actions.
    /// </summary>
    abstract class CommonInput
    {
        public CommonInput()
        {
            // Case-insensitive, so "$Foo" and "%foo" land on the same key "Foo", and whichever is
            // written last wins.
            this.Variables = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
        }

        /// <summary>
        /// Gets a dictionary of variables to use within the operation.
        /// </summary>
        [JsonIgnore]
        public IDictionary<string, string> Variables { get; protected set; }

        /// <summary>
        /// Gets or sets extended properties provided via JSON.
        /// 
        /// These properties will be examined and added to the Variables dictionary, if possible.
        /// </summary>
        [JsonExtensionData(ReadData = true, WriteData = false)]
        protected Dictionary<string, JToken> ExtendedProperties { get; set; }

        /// <summary>
        /// Parses the JSON reader's input object, assigning known properties on the input model and
        /// placing any unknown properties in the Variables dictionary.
        /// </summary>
        public void ParseAndAssignProperties(JsonTextReader json)
        {
            // Indexed case-insensitively, so a JSON name "releaseNumber" matches a ReleaseNumber
            // property.
            var properties = this.GetType().GetProperties(BindingFlags.Instance | BindingFlags.Public).ToDictionary(p => p.Name, p => p, StringComparer.OrdinalIgnoreCase);

            while (json.Read())
            {
                if (json.TokenType == JsonToken.PropertyName)
                {
                    string propertyName = json.Value.ToString();
                    // ReadAsString moves the reader onto the value and returns its text, e.g. 5
                    // becomes "5", so any later skip leaves the reader positioned after the value.
                    string propertyValue = json.ReadAsString();
                    if (string.IsNullOrEmpty(propertyName))
                        continue;

                    // For example "@Version": "1.2" stores Variables["Version"] = "1.2".
                    if (propertyName[0] == '$' || propertyName[0] == '@' || propertyName[0] == '%')
                    {
                        // variable
                        Variables[propertyName.Substring(1)] = propertyValue;
                    }
                    else
                    {
                        // Names without a prefix that match no public property are ignored.
                        var prop = properties.GetValueOrDefault(propertyName);
                        if (prop != null)
                            prop.SetValue(this, ChangeType(propertyValue, prop.PropertyType));
                    }
                }
            }
        }

        /// <summary>
        /// Parses variables from the request's query string and form.
        /// </summary>
        /// <returns>Parsed variables.</returns>
        public static IDictionary<string, string> ParseVariablesFromRequest(HttpRequest request)
        {
            // Null keys are dropped first. ToDictionary throws on a duplicate stripped name, e.g.
            // "$a" in both query and form, or "$a" with "%a". Values come from the HttpRequest
            // indexer, which searches the query string before the form.
            return request.QueryString.AllKeys.Concat(request.Form.AllKeys)
                .Where(k => k != null)
                .Where(k => k.IndexOfAny(new[] { '$', '@', '%' }) == 0)
                .Select(k => new { Name = k.Substring(1), Value = request[k] })
                .ToDictionary(v => v.Name, v => v.Value, StringComparer.OrdinalIgnoreCase);
        }

        protected static T ReadJsonFromRequestContent<T>(HttpRequest request)
            where T : CommonInput
        {
            using (var r = new StreamReader(request.InputStream, PrivobexLib.UTF8Encoding))
            using (var json = new JsonTextReader(r))
            {
                var input = JsonSerializer.CreateDefault().Deserialize<T>(json);
                input.ApplyExtendedPropertiesToVariables();
                return input;
            }
        }

        protected void ApplyExtendedPropertiesToVariables()
        {
            if (this.ExtendedProperties == null)
                return;

            foreach (var prop in this.ExtendedProperties)
            {
                // Only string tokens become variables: "$count": 5 is dropped here, whereas
                // ParseAndAssignProperties would store "5".
                if (prop.Value.Type != JTokenType.String)
                    continue;

                var key = prop.Key;
                if (key[0] != '$' && key[0] != '@' && key[0] != '%')
                    continue;

                this.Variables[key.Substring(1)] = prop.Value.ToString();
            }
        }

        /// <summary>
        /// Maps raw text onto a property type. For int, unparseable text gives 0, and for int? it
        /// gives null. For long, long.Parse throws on null or invalid text. A bool is true only for
        /// "true" in any case. A DateTime? is null when empty and otherwise parsed with its offset
        /// and converted to UTC, so a "+02:00" time becomes two hours earlier. Any other type
        /// receives the string unchanged.
        /// </summary>
        private static object ChangeType(string value, Type propertyType)
        {
            if (propertyType == typeof(int))
                return AH.ParseInt(value).GetValueOrDefault();
            else if (propertyType == typeof(long))
                return long.Parse(value);
            else if (propertyType == typeof(int?))
                return AH.ParseInt(value);
            else if (propertyType == typeof(bool))
                return string.Equals(value, "true", StringComparison.OrdinalIgnoreCase);
            else if (propertyType == typeof(DateTime?))
                return string.IsNullOrEmpty(value) ? default(DateTime?) : DateTimeOffset.Parse(value).UtcDateTime;

            return value;
        }
    }
}
