/*
 * Packs a set of optional IDs, a release number and an int array into one URL-encoded string, and
 * reads such a string back into a new instance. Serialization walks the public properties by
 * reflection, writes "|Name=value" for each non-null one, escapes pipes inside values with a
 * backslash, tags int arrays and comma-joins them, then URL-encodes the whole string.
 * Deserialization splits on unescaped pipes, splits each piece at its first '=', unescapes the
 * value and converts it to the property's type, unwrapping Nullable. Deserialization does not
 * URL-decode its input.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Text;
using System.Text.RegularExpressions;
using System.Web;

namespace Privobex.BuildMaster.Web.Controls
{
    internal sealed class RecipePropertyInfo
    {
        /// <summary>
        /// Tag that marks an array value. It is "Int32[]:", from the CLR type name, and it lets
        /// deserialization tell an array from a scalar.
        /// </summary>
        private static readonly string intArrayPrepend = typeof(int[]).Name + ":";
        /// <summary>
        /// Matches a pipe that has no backslash before it, so "a\|b|c" splits into "a\|b" and "c".
        /// </summary>
        private static readonly Regex splitOnPipesRegex = new Regex(@"(?<!\\)\|", RegexOptions.Compiled);

        public int?       ActionGroupId           { get; set; }
        public int?       ApplicationId           { get; set; }
        public int?       ActionSequence          { get; set; }
        public int?       ApplicationGroupId      { get; set; }
        public int?       BuildNumber             { get; set; }
        public string     ReleaseNumber           { get; set; }
        public int?       EnvironmentId           { get; set; }
        public int?       ChangeControlId         { get; set; }
        public int?       ConfigurationFileId     { get; set; }
        public int?       DatabaseChangeScriptId  { get; set; }
        public int?       DatabaseProviderId      { get; set; }
        public int?       ExecutionId             { get; set; }
        public int?       IssueTrackingProviderId { get; set; }
        public int?       ScmProviderId           { get; set; }
        public int?       ServerId                { get; set; }
        public int[]      WorkflowSteps           { get; set; }
        public int?       WorkflowId              { get; set; }
        public int?       WorkflowStepSequence    { get; set; }

        public static RecipePropertyInfo DeserializeFromQueryStringValue(string value)
        {
            RecipePropertyInfo ret = new RecipePropertyInfo();
            // The leading pipe written by serialization yields an empty first piece, which Where
            // drops. Each piece is cut at its first '=' only, so a value may itself contain '='. A
            // piece with no '=' throws IndexOutOfRangeException, and a repeated name throws from
            // ToDictionary.
            Dictionary<string, string> inputDictionary = splitOnPipesRegex.Split(value ?? "")
                .Where(val => !string.IsNullOrEmpty(val))
                .ToDictionary(p => p.Split(new[] { '=' }, 2)[0], p => p.Split(new[] { '=' }, 2)[1]);

            // Names in the input that match no property are ignored, and properties missing from
            // the input keep their defaults.
            foreach (var prop in typeof(RecipePropertyInfo).GetProperties())
            {
                if (inputDictionary.ContainsKey(prop.Name))
                {
                    var propertyValueString = Unescape(inputDictionary[prop.Name]);
                    // For example, "Int32[]:1,2,3" becomes {1, 2, 3}, and "Int32[]:" becomes an
                    // empty array because empty entries are removed.
                    if (propertyValueString.StartsWith(intArrayPrepend))
                        prop.SetValue(ret, propertyValueString.Substring(intArrayPrepend.Length).Split(new[] { "," }, StringSplitOptions.RemoveEmptyEntries).Select(i => int.Parse(i)).ToArray(), null);
                    else
                        prop.SetValue(ret, ChangeType(propertyValueString, prop.PropertyType), null);
                }
            }

            return ret;
        }
        public string SerializeToQueryStringValue()
        {
            var builder = new StringBuilder();

            // Property order does not matter to deserialization, which looks values up by name.
            foreach (var pInfo in this.GetType().GetProperties())
            {
                var val = pInfo.GetValue(this, null);
                if (val != null)
                {
                    if (val is int[])
                        val = intArrayPrepend + string.Join(",", ((int[])val).Select(i => i.ToString()).ToArray());

                    // With only BuildNumber 5 and ReleaseNumber "1.0" set, the builder holds
                    // "|BuildNumber=5|ReleaseNumber=1.0", in GetProperties order.
                    builder.AppendFormat("|{0}={1}", pInfo.Name, Escape(val.ToString()));
                }
            }

            // Encoding turns the pipes, '=' and commas into percent escapes so the result can sit
            // inside a single query-string value.
            return HttpUtility.UrlEncode(builder.ToString());
        }
        public override string ToString()
        {
            return SerializeToQueryStringValue();
        }

        private static string Escape(string value)
        {
            return value.Replace(@"|", @"\|");
        }
        private static string Unescape(string value)
        {
            return value.Replace(@"\|", @"|");
        }
        /// <summary>
        /// Nullable property types are converted to their underlying type, because
        /// Convert.ChangeType cannot target Nullable&lt;T&gt; directly. String targets convert to
        /// themselves. A null source returns null.
        /// </summary>
        private static object ChangeType(IConvertible obj, Type toType)
        {
            if (obj == null) return null;

            Type t = Nullable.GetUnderlyingType(toType);

            if (t != null)
                return Convert.ChangeType(obj, t);
            else
                return Convert.ChangeType(obj, toType);
        }
    }
}
