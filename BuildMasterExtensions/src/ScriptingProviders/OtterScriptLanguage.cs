/*
 * Describes OtterScript to the scripting system and reads a script's metadata from the extra
 * headers the compiler reports. ParseScriptInfo compiles the script text and passes the output to
 * Parse, which takes the description and parameters from those headers. Malformed parameter
 * headers become warnings instead of errors.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using Privobex.BuildMaster.Extensibility.Operations.OtterScript;
using Privobex.Extensibility;
using Privobex.Extensibility.RaftRepositories;
using Privobex.Extensibility.ScriptLanguages;
using Privobex.Extensions.Scripting;
using Privobex.ExecutionEngine.Parser;
using Privobex.ExecutionEngine.Parser.Processor;

namespace Privobex.BuildMaster.Extensibility.ScriptingProviders
{
    [DisplayName("OtterScript")]
    [Description("Parses additional headers in OtterScript scripts.")]
    public sealed class OtterScriptLanguage : ScriptLanguageInfo
    {
        public override string LanguageName => "OtterScript";
        public override string FileExtension => ".otter";
        public override string SyntaxName => "otterscript";
        public override Type CallOperationType => typeof(OSCallOperation);
        public override ScriptParameterUsage ParameterUsage => ScriptParameterUsage.Static | ScriptParameterUsage.Dynamic;
        public override FileResource Icon { get; } = new AhEmbeddedFileResourceShim("otterscript.svg", "image/svg+xml");

        public static ScriptInfo Parse(ScriptProcessorOutput compiledScript)
        {
            var warnings = new List<string>();
            // The first header starting with "Description " supplies the description; [12..] drops
            // that 12-character prefix, and when no such header exists the description is null.
            var description = compiledScript.AdditionalHeaders.FirstOrDefault(s => s.StartsWith("Description "))?[12..];
            return new ScriptInfo(GetParameters(compiledScript.AdditionalHeaders, warnings).ToList(), description, warnings, null, null, null);
        }
        protected override ScriptInfo ParseScriptInfo(RaftItem2 script)
        {
            try
            {
                using var reader = script.OpenTextReader();
                var output = Compiler.Compile(reader);
                return Parse(output);
            }
            catch (Exception ex)
            {
                // Any failure to open or compile the script is returned as an error result instead
                // of being thrown.
                return new ScriptInfo(ex);
            }
        }

        private static IEnumerable<ScriptParameterInfo> GetParameters(IEnumerable<string> additionalHeaders, List<string> warnings)
        {
            // The index counts every header, not just parameter headers, so a warning's number is
            // the header's position among all of them; starting at -1 makes the first header 0.
            var i = -1;
            foreach (var header in additionalHeaders)
            {
                i++;
                if (header.StartsWith("Parameter "))
                {
                    ScriptParameterInfo parameter;
                    try
                    {
                        parameter = ScriptParameterInfo.Parse(header["Parameter ".Length..]);
                    }
                    catch (FormatException ex)
                    {
                        // A parameter header that fails with a FormatException is reported and
                        // skipped. Other exceptions propagate out of the enumeration when Parse
                        // calls ToList.
                        warnings.Add($"##AH #{i} format error: {ex.Message}");
                        parameter = null;
                    }

                    if (parameter != null)
                        yield return parameter;
                }
            }
        }
    }
}
