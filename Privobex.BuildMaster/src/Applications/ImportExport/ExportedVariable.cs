/*
 * Converts one stored variable into a JSON-friendly form, turning its raw byte value into text and
 * keeping its type code and flags.
 */
using System.ComponentModel;
using Privobex.BuildMaster.Data;
using PrivobexLib;
using Newtonsoft.Json;

namespace Privobex.BuildMaster.Applications.ImportExport
{
    [JsonObject]
    public sealed class ExportedVariable
    {
        public ExportedVariable()
        {
        }
        public ExportedVariable(IVariableData v)
        {
            this.Name = v.Variable_Name;
            this.Type = v.ValueType_Code;
            // A null byte value is replaced by an empty array before decoding, so Value becomes an
            // empty string and not null.
            this.Value = UTF8Encoding.GetString(v.Variable_Value ?? []);
            this.Sensitive = v.Sensitive_Indicator;
            this.Evaluate = v.EvaluateVariables_Indicator;
        }
        public string Name { get; set; }
        /// <summary>
        /// Imported JSON without Type keeps the initializer's "S", and the attribute declares that
        /// same default to Json.NET.
        /// </summary>
        [DefaultValue("S")]
        public string Type { get; set; } = "S";
        public string Value { get; set; }
        public bool Sensitive { get; set; }
        public bool Evaluate { get; set; }
    }
}
