/*
 * Answers requests under /api/json. A path naming one API method is looked up in
 * ApiMethodInfo.Methods, and arguments are bound from the query string, then form fields, then,
 * for a JSON content type, body properties, each later source overwriting earlier values for the
 * same parameter. Every value is converted to its parameter's type by CoerceString or
 * CoerceProperty before the method is invoked; a conversion failure or an ArgumentException from
 * the call becomes HTTP 400, and an unknown name becomes 404. A non-null result is written as JSON
 * with YNIndicator values as booleans, and a path naming no single method gets an HTML reference
 * page built from the same method list.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text.RegularExpressions;
using System.Threading.Tasks;
using System.Web;
using Privobex.Data;
using Privobex.Diagnostics;
using Privobex.ExecutionEngine;
using Privobex.Web;
using Privobex.Web.Handlers;
using Privobex.Web.Handlers.Api;
using Privobex.Web.PageFree;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using BM = Privobex.BuildMaster;
using BMWeb = Privobex.BuildMaster.Web;

namespace Privobex.BuildMaster.Web.WebApplication.SimpleHandlers.Api
{
    [RegexUrl("/api/json", "(?>.*)")]
    internal sealed class JsonApiHandler : Privobex.Web.Handlers.Api.ApiKeySecuredHandler // the library's; this namespace holds an older one (Types.cs)
    {
        /// <summary>
        /// Matches exactly one path segment after /api/json/, with an optional trailing slash, in
        /// any letter case: /api/json/Foo/ captures Foo, while /api/json and /api/json/a/b fail and
        /// get the help page.
        /// </summary>
        private static readonly LazyRegex UrlRegex = new LazyRegex(@"^/api/json/(?<1>[^/]+)/?$", RegexOptions.CultureInvariant | RegexOptions.Compiled | RegexOptions.ExplicitCapture | RegexOptions.IgnoreCase);
        private const string RootPath = "/api/json";

        protected override bool AllowGZip => true;

        protected override async Task ProcessRequestInternalAsync(HttpContext context, LoggedResponseStream output, WrappedApiKey apiKey)
        {
            StandardApiHandler.EnsureMethod(context, "GET", "POST");
            ValidateKey(apiKey.Key);

            var match = UrlRegex.Match(context.Request.Url.AbsolutePath);
            if (!match.Success)
            {
                DisplayHelp(context, output);
                return;
            }

            // The captured name is percent-decoded before lookup, so Foo%5FBar is looked up as
            // Foo_Bar.
            string methodName = Uri.UnescapeDataString(match.Groups[1].Value);
            var method = ApiMethodInfo.Methods.GetValueOrDefault(methodName);
            if (method == null)
                throw new HttpException(404, "There is no API method named " + methodName);

            // parse the arguments into a Dictionary with type coercion
            var rawArguments = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
            // Both sources fill one case-insensitive dictionary, query first, so ?count=1 with a
            // posted Count=2 leaves 2.
            foreach (string key in context.Request.QueryString.Keys)
                rawArguments[key] = context.Request.QueryString[key];
            foreach (string key in context.Request.Form.Keys)
                rawArguments[key] = context.Request.Form[key];

            // The key's name matches here in any letter case, so it can never bind to a method
            // parameter.
            rawArguments.Remove("API_Key");

            var arguments = new Dictionary<string, object>(StringComparer.OrdinalIgnoreCase);
            foreach (var raw in rawArguments)
            {
                // Names matching no parameter are skipped; matched values are stored under the
                // parameter's declared name, whatever casing the request used.
                var param = method.Parameters.FirstOrDefault(p => string.Equals(raw.Key, p.Name, StringComparison.OrdinalIgnoreCase));
                if (param == null)
                    continue;

                try
                {
                    // A value that cannot be converted, such as abc for an Int32 parameter, throws
                    // in CoerceString and is reported as 400 with the parameter name and the error
                    // message.
                    arguments[param.Name] = CoerceString(param.Type, raw.Value);
                }
                catch (Exception ex)
                {
                    throw new HttpException(400, "Invalid value for \"" + param.Name + "\": " + ex.Message);
                }
            }

            // if the request is JSON, allow JSON values; allow these to override the given values in the query string
            if (context.Request.ContentType?.IndexOf("application/json", StringComparison.OrdinalIgnoreCase) > -1)
            {
                // The whole body is loaded as one JSON object; JObject.Load throws on an array or
                // scalar root, and that exception is raised outside the try blocks below.
                using (var inputReader = new RequestInputStreamReader(context.Request.InputStream, context.Request.ContentEncoding))
                using (var jsonReader = new JsonTextReader(inputReader))
                {
                    var jsonRoot = JObject.Load(jsonReader);
                    foreach (var jprop in jsonRoot.Properties())
                    {
                        // "API_Key" is not a method argument
                        if (string.Equals(jprop.Name, "API_Key", StringComparison.OrdinalIgnoreCase))
                            continue;

                        // Processed after the string sources, so ?count=1 with a body of
                        // {"count":2} binds 2.
                        var param = method.Parameters.FirstOrDefault(p => string.Equals(jprop.Name, p.Name, StringComparison.OrdinalIgnoreCase));
                        if (param == null)
                            continue;

                        try
                        {
                            arguments[param.Name] = CoerceProperty(param.Type, jprop.Value);
                        }
                        catch (Exception ex)
                        {
                            throw new HttpException(400, "Invalid value for \"" + param.Name + "\": " + ex.Message);
                        }
                    }
                }
            }

            // Invoke, and get the result
            object response;
            try
            {
                // Only ArgumentException is mapped to 400; any other exception from the method
                // propagates unchanged.
                response = method.Invoke(arguments);
            }
            catch (ArgumentException ex)
            {
                throw new HttpException(400, ex.Message);
            }

            // Write the result to the output with the appropriate content type (JSON)
            if (response != null)
            {
                context.Response.ContentType = "application/json";
                // The final true keeps the output stream open when the writer is disposed, since
                // the stream is owned by the caller.
                using (var writer = new StreamWriter(output, PrivobexLib.UTF8Encoding, 4096, true))
                {
                    // A fresh serializer per request carries the converter that writes YNIndicator
                    // and YNIndicator? as JSON true, false or null.
                    var serializer = JsonSerializer.Create(new JsonSerializerSettings { Converters = { new YNIndicatorConverter() } });
                    serializer.Serialize(writer, response);

                    await writer.FlushAsync();
                }
            }
        }

        /// <summary>
        /// Builds a standalone HTML page describing every registered method in name order, each
        /// followed by a br element.
        /// </summary>
        private static void DisplayHelp(HttpContext context, LoggedResponseStream output)
        {
            // do not log the HTML response
            output.SkipLoggingResponse = true;

            context.Response.ContentType = "text/html";
            using (var writer = new StreamWriter(output, PrivobexLib.UTF8Encoding, 4096, true))
            {
                writer.WriteLine("<!DOCTYPE html>");
                // WriteEndTag takes no tag name, so every WriteStartTag below stays paired with
                // one in strictly nested order.
                using (var html = new SlimHtmlTextWriter(writer))
                {
                    var methods = from m in ApiMethodInfo.Methods.Values
                                  orderby m.Name
                                  select m;

                    html.WriteStartTag("html");

                    // head
                    html.WriteStartTag("head");
                    WriteElementString(html, "title", "Native JSON API Reference");
                    html.WriteStartTag("style");
                    html.WriteAttribute("type", "text/css");
                    html.WriteLine(".dataType { color: blue; font-family: Consolas, \"Courier New\", monospace; }");
                    html.WriteLine(".code { font-family: Consolas, \"Courier New\", monospace; }");
                    html.WriteEndTag();
                    html.WriteEndTag();

                    // body
                    html.WriteStartTag("body");
                    WriteElementString(html, "h1", "Native JSON API Reference");
                    foreach (var method in methods)
                    {
                        WriteMethodInfo(html, method);
                        html.WriteStartTag("br");
                        html.WriteEndTag();
                    }

                    html.WriteEndTag();

                    html.WriteEndTag();
                }
            }
        }
        /// <summary>
        /// Writes one method's section: heading, description, arguments, a sketch of the returned
        /// JSON, and any remarks.
        /// </summary>
        private static void WriteMethodInfo(SlimHtmlTextWriter writer, ApiMethodInfo storedProcRow)
        {
            // name/description
            WriteElementString(writer, "h2", storedProcRow.Name);
            WriteElementString(writer, "p", storedProcRow.Description);

            // parameters
            writer.WriteStartTag("p");
            WriteElementString(writer, "em", "Arguments:");
            writer.WriteEndTag();
            writer.WriteStartTag("ul");

            var parameters = storedProcRow.Parameters;
            if (parameters.Count > 0)
            {
                foreach (var param in parameters)
                {
                    writer.WriteStartTag("li");

                    writer.WriteStartTag("span");
                    writer.WriteAttribute("class", "code");

                    writer.WriteStartTag("span");
                    writer.WriteAttribute("class", "dataType");
                    writer.WriteEncodedText(param.FriendlyTypeName);
                    writer.WriteEndTag();

                    writer.Write(' ');

                    writer.WriteEncodedText(param.Name);

                    // Out parameters and parameters with defaults are both shown as optional.
                    if (param.HasDefaultValue || param.IsOut)
                    {
                        writer.Write(' ');
                        WriteElementString(writer, "em", "(optional)");
                    }
                    writer.WriteEndTag();

                    writer.WriteEndTag();
                }
            }
            else
            {
                WriteElementString(writer, "li", "None");
            }

            writer.WriteEndTag();

            // return type
            writer.WriteStartTag("p");
            WriteElementString(writer, "em", "Returns:");
            writer.WriteEndTag();
            writer.WriteStartTag("pre");
            writer.WriteAttribute("class", "code");
            // The return kind decides the sketch; a kind not listed here leaves the pre element
            // empty.
            switch (storedProcRow.ReturnType)
            {
                case ApiMethodReturnType.Void:
                    writer.Write(FormatDataType(typeof(void)));
                    break;

                // The declared return type is itself the row, printed as one object with a line
                // per public property.
                case ApiMethodReturnType.Row:
                    WriteType(writer, storedProcRow.Method.ReturnType, 0);
                    break;

                case ApiMethodReturnType.Table:
                    writer.WriteLine('[');
                    // Requires a generic return type whose first type argument is the row type;
                    // List<Row> prints Row's properties indented one level inside the brackets.
                    WriteType(writer, storedProcRow.Method.ReturnType.GetGenericArguments()[0], 1);
                    writer.WriteLine("]");
                    break;

                case ApiMethodReturnType.Set:
                    WriteMultiType(writer, storedProcRow.Method.ReturnType, 0);
                    break;

                case ApiMethodReturnType.OutParameter:
                    // Shows the type of the first out parameter; First throws if the method has
                    // none.
                    writer.Write(FormatDataType(parameters.First(p => p.IsOut).Type));
                    break;
            }
            writer.WriteEndTag();

            // remarks
            if (!string.IsNullOrWhiteSpace(storedProcRow.Remarks))
            {
                writer.WriteStartTag("p");
                WriteElementString(writer, "em", "Remarks:");
                writer.WriteEndTag();

                writer.WriteStartTag("p");
                var first = true;
                var inPre = false;
                // Tab-led lines are grouped into pre blocks and other lines joined with br, with
                // first reset at each switch so no separator leads a block: Usage:, tab foo, tab
                // bar, Done gives Usage:, a pre block of foo and bar on two lines, then Done.
                foreach (string p in Regex.Split(storedProcRow.Remarks, @"\r?\n"))
                {
                    if (p.StartsWith("\t"))
                    {
                        if (!inPre)
                        {
                            writer.Write("<pre class=\"code\">");
                            inPre = true;
                            first = true;
                        }

                        if (!first)
                            writer.Write(Environment.NewLine);

                        // Only the first tab is stripped, so deeper indentation survives; the text
                        // is encoded by hand because this raw write bypasses WriteEncodedText.
                        writer.Write(HttpUtility.HtmlEncode(p.Substring(1)));
                    }
                    else
                    {
                        if (inPre)
                        {
                            writer.Write("</pre>");
                            inPre = false;
                            first = true;
                        }

                        if (!first)
                            writer.Write("<br/>");

                        writer.WriteEncodedText(p);
                    }
                    first = false;
                }

                if (inPre)
                    writer.Write("</pre>");

                writer.WriteEndTag();
            }
        }

        /// <summary>
        /// Unwraps Nullable&lt;T&gt; first, so int? parses as int and an empty string for int?
        /// throws from Convert.ChangeType instead of giving null.
        /// </summary>
        private static object CoerceString(Type targetType, string value)
        {
            var underlyingType = Nullable.GetUnderlyingType(targetType) ?? targetType;
            if (underlyingType == typeof(YNIndicator))
            {
                // YNIndicator.TryParse is tried first, then bool.TryParse, which takes true or
                // false in any letter case; anything else is rejected.
                var newInd = YNIndicator.TryParse(value);
                if (newInd != null)
                    return newInd.Value;

                bool b;
                if (bool.TryParse(value, out b))
                    return new YNIndicator(b);

                throw new ArgumentException("Value must be Y, N, true, or false.");
            }
            else if (underlyingType == typeof(byte[]))
            {
                // Binary parameters take Base64 text; invalid Base64 throws FormatException, which
                // the caller reports as 400.
                return Convert.FromBase64String(value);
            }
            else if (underlyingType == typeof(DateTimeOffset))
            {
                // Parsed with the current culture; a string without an offset takes the local time
                // zone's offset.
                return DateTimeOffset.Parse(value);
            }
            else
            {
                return Convert.ChangeType(value, underlyingType);
            }
        }
        /// <summary>
        /// Converts a JSON body value; reference types and Nullable&lt;T&gt; parameters accept
        /// null, while a null for a plain value type is rejected.
        /// </summary>
        private static object CoerceProperty(Type targetType, JToken value)
        {
            var underlyingType = Nullable.GetUnderlyingType(targetType) ?? targetType;
            if (value == null)
            {
                if (underlyingType.IsClass || underlyingType != targetType)
                    return null;
                throw new ArgumentException("Value cannot be null.");
            }

            if (underlyingType == typeof(YNIndicator))
            {
                // A JSON string gets exactly the string rules above; a JSON boolean maps straight
                // to YNIndicator.
                if (value.Type == JTokenType.String)
                    return CoerceString(underlyingType, (string)value);

                var boolValue = (bool?)value;
                if (boolValue != null)
                    return new YNIndicator(boolValue.Value);

                var newInd = YNIndicator.TryParse((string)value);
                if (newInd == null)
                    throw new ArgumentException("Value must be Y, N, true, or false.");

                return newInd.Value;
            }
            else if (underlyingType == typeof(DateTimeOffset))
            {
                // The cast takes a date token or a date string; a JSON null becomes null.
                var dateValue = (DateTimeOffset?)value;
                if (dateValue != null)
                    return dateValue.Value;

                return null;
            }
            else
            {
                // JValue implements IConvertible, so primitives convert here, while an object or
                // array value throws and is reported as 400 by the caller.
                return Convert.ChangeType(value, underlyingType);
            }
        }
        /// <summary>
        /// Prints public properties as a JSON-like object, two spaces per level: at tabs 1, a
        /// property int? Id becomes four spaces then "Id": Int32.
        /// </summary>
        private static void WriteType(TextWriter writer, Type type, int tabs)
        {
            WriteTabs(writer, tabs);
            writer.WriteLine('{');
            foreach (var prop in type.GetProperties())
            {
                WriteTabs(writer, tabs + 1);
                writer.WriteLine("\"" + prop.Name + "\": " + FormatDataType(prop.PropertyType));
            }
            WriteTabs(writer, tabs);
            writer.WriteLine('}');
        }
        /// <summary>
        /// For Set results, each public property must be generic and is printed as a named array of
        /// its first type argument's fields.
        /// </summary>
        private static void WriteMultiType(TextWriter writer, Type type, int tabs)
        {
            WriteTabs(writer, tabs);
            writer.WriteLine('{');

            foreach (var prop in type.GetProperties())
            {
                WriteTabs(writer, tabs + 1);
                writer.WriteLine("\"" + prop.Name + "\": [");
                WriteType(writer, prop.PropertyType.GetGenericArguments()[0], tabs + 2);
                WriteTabs(writer, tabs + 1);
                writer.WriteLine("]");
            }
            WriteTabs(writer, tabs);
            writer.WriteLine('}');
        }
        /// <summary>
        /// Uses Type.Name, so a generic type shows its arity suffix, for example List`1, and
        /// encodes it because callers write the result as raw markup.
        /// </summary>
        private static string FormatDataType(Type type) => "<span class=\"dataType\">" + HttpUtility.HtmlEncode((Nullable.GetUnderlyingType(type) ?? type).Name) + "</span>";
        private static void WriteElementString(SlimHtmlTextWriter writer, string tagName, string value)
        {
            writer.WriteStartTag(tagName);
            writer.WriteEncodedText(value ?? string.Empty);
            writer.WriteEndTag();
        }

        private static void WriteTabs(TextWriter writer, int count)
        {
            for (int i = 0; i < count; i++)
            {
                writer.Write("  ");
            }
        }

        private sealed class YNIndicatorConverter : JsonConverter
        {
            public override bool CanConvert(Type objectType) => objectType == typeof(YNIndicator) || objectType == typeof(YNIndicator?);

            public override object ReadJson(JsonReader reader, Type objectType, object existingValue, JsonSerializer serializer) => throw new NotSupportedException();

            public override void WriteJson(JsonWriter writer, object value, JsonSerializer serializer)
            {
                // A boxed YNIndicator unboxes into YNIndicator?, so both declared forms land here;
                // null becomes JSON null, anything else its bool conversion.
                var nullableValue = value as YNIndicator?;
                if (nullableValue == null)
                    writer.WriteNull();
                else
                    writer.WriteValue((bool)nullableValue.Value);
            }
        }
    }
}
