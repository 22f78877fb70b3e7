/*
 * Extracts one dot-separated component of a release number, chosen by position or by name. The
 * release number comes from the parameter or from the context release. The regex splits it into up
 * to four groups, and Part picks one of them. Unmatched input, an unknown part or an absent
 * component all give an empty string.
 */
using System;
using System.ComponentModel;
using System.Text.RegularExpressions;
using Privobex.BuildMaster.Data;
using Privobex.BuildMaster.Data.Tables;
using Privobex.Documentation;
using Privobex.Extensibility;
using Privobex.Extensibility.VariableFunctions;

namespace Privobex.BuildMaster.Extensibility.VariableFunctions.Release
{
    [ScriptAlias("ReleaseNumberPart")]
    [Description("a part (major, minor, build, revision) of the current or specified release number")]
    [Tag("releases")]
    public sealed class ReleaseNumberPartVariableFunction : ScalarVariableFunction
    {
        /// <summary>
        /// Accepts one or more dot-separated parts, so "1.2" gives major and minor. In "1.2.3.4.5"
        /// the revision group captures "4.5".
        /// </summary>
        internal static readonly LazyRegex VersionComponentRegex = new LazyRegex(@"^(?<1>[^\.]+)(\.(?<2>[^\.]+)(\.(?<3>[^\.]+)(\.(?<4>.+))?)?)?$", RegexOptions.Compiled | RegexOptions.ExplicitCapture);

        [VariableFunctionParameter(0)]
        [Description("Must be \"major\" or \"1\", \"minor\" or \"2\", \"build\" or \"3\" , \"revision\" or \"4\"")]
        public string Part { get; set; }

        [VariableFunctionParameter(1, Optional = true)]
        public string ReleaseNumber { get; set; }

        protected override object EvaluateScalar(IVariableFunctionContext context)
        {
            if (context is not IBuildMasterContext bmContext)
                throw new NotSupportedException("An instance of IBuildMasterContext is required for this variable function");

            var releaseNumber = AH.CoalesceString(this.ReleaseNumber, DB.Releases_GetReleaseSlimById(bmContext.ReleaseId)?.Release_Number);

            // A null release number becomes an empty string, which fails the match because the
            // first group needs at least one character. Input with an empty part, such as "1..2",
            // fails for the same reason.
            var versionComponents = VersionComponentRegex.Match(releaseNumber ?? string.Empty);
            if (!versionComponents.Success)
                return string.Empty;

            // Numeric parts are tried first. Names are then matched case-sensitively by the
            // switch, so "Major" yields null and an empty result.
            int? index = AH.ParseInt(this.Part);
            if (index == null)
                index = this.Part switch
                {
                    "major" => 1,
                    "minor" => 2,
                    "build" => 3,
                    "revision" => 4,
                    _ => null
                };

            // For example, with "2.5" the part "build" maps to group 3, which did not take part in
            // the match, so the result is empty, while "minor" gives "5".
            return index == null || !versionComponents.Groups[index.Value].Success
                ? string.Empty
                : versionComponents.Groups[index.Value].Value;
        }
    }
}
