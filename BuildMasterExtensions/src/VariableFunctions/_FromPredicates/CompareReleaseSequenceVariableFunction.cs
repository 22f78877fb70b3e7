/*
 * Compares two release numbers of the current application; the second defaults to the release in
 * context. The equality operators compare the numbers as text, ignoring case. The ordering
 * operators look up each release's sequence in the database and compare those values.
 */
using System.ComponentModel;
using Privobex.BuildMaster;
using Privobex.BuildMaster.Data;
using Privobex.Extensibility;
using Privobex.Extensibility.VariableFunctions;

namespace Privobex.BuildMaster.Extensibility.VariableFunctions._FromPredicates;


[ScriptAlias("CompareReleaseSequence")]
[Description("compares the release number of the current application with a specified release number")]
[Privobex.Documentation.Tag("releases")]
public sealed class CompareReleaseSequenceVariableFunction : ScalarVariableFunction
{
    [ScriptAlias("operator")]
    [VariableFunctionParameter(0)]
    [Description("Valid operators are: ==, !=, &gt;, &lt;, &gt;=, &lt;=")]
    public string ComparisonMode { get; set; }

    [ScriptAlias("releaseNum1")]
    [VariableFunctionParameter(1)]
    public string ReleaseNumber1 { get; set; }

    [ScriptAlias("releaseNum2")]
    [VariableFunctionParameter(2, Optional = true)]
    [Description("Defaults to the current release number in context when not specified.")]
    public string ReleaseNumber2 { get; set; }

    protected override object EvaluateScalar(IVariableFunctionContext context)
    {
        if (context is not IBuildMasterContext bmContext)
            throw new NotSupportedException("An instance of IBuildMasterContext is required for this variable function");

        // The compared value is the second argument, or the number of the release in context
        // looked up by its id.
        var currentReleaseNumber = AH.CoalesceString(this.ReleaseNumber2, DB.Releases_GetReleaseSlimById(bmContext.ReleaseId)?.Release_Number);

        // The equality operators never look up sequences. So 1.0 and 1.00 count as different,
        // while RC1 and rc1 count as equal.
        if (this.ComparisonMode == "==")
            return string.Equals(this.ReleaseNumber1, currentReleaseNumber, StringComparison.OrdinalIgnoreCase);

        if (this.ComparisonMode == "!=")
            return !string.Equals(this.ReleaseNumber1, currentReleaseNumber, StringComparison.OrdinalIgnoreCase);

        // A release number that is not found in the application gets sequence -1. For example, an
        // unknown operand against a current release with sequence 3 makes > true.
        long curReleaseNumber = DB.Releases_GetReleaseSlim(bmContext.ApplicationId, currentReleaseNumber)?.Release_Sequence ?? -1;

        long operand = DB.Releases_GetReleaseSlim(bmContext.ApplicationId, this.ReleaseNumber1)?.Release_Sequence ?? -1;

        // The current release is on the left, so < is true when it comes before releaseNum1. Any
        // other operator text throws only after both lookups have run.
        return this.ComparisonMode switch
        {
            "<" => curReleaseNumber < operand,
            ">" => curReleaseNumber > operand,
            "<=" => curReleaseNumber <= operand,
            ">=" => curReleaseNumber >= operand,
            _ => throw new VariableFunctionArgumentException("Invalid operator.")
        };
    }
}
