using System.Linq;
using System.Xml.Linq;
using Privobex.BuildMaster.Data.TableTypes;
using Privobex.Data;

namespace Privobex.BuildMaster.Data.StoredProcedures;

/// <summary>
/// Creates a build of a release named by its number, with the variables of a
/// &lt;Variables&gt;&lt;Variable Name Value/&gt;&lt;/Variables&gt; document. It runs the same
/// Builds_CreateBuild procedure as <see cref="DB.Builds_CreateBuild"/>, which takes the release id,
/// the variables as rows and the release's pipeline; the promotion and execution arguments of the
/// older call have no counterpart there and are not used.
/// </summary>
public sealed class Builds_CreateBuild(int? Application_Id, string Release_Number, string PromoteBuild_Indicator, string StartExecution_Indicator, DateTime? ExecutionStart_Date, string Build_Number, string Variables_Xml, int? PromoteTo_Environment_Id, string Promotion_Comments_Text, string BuildImporter_Configuration, int? Build_Id)
{
    /// <summary>
    /// The new build's number, once executed (the requested one, or the one the release assigned).
    /// </summary>
    public string Build_Number { get; private set; } = Build_Number;
    /// <summary>
    /// The new build's id, once executed.
    /// </summary>
    public int? Build_Id { get; private set; } = Build_Id;

    public void Execute()
    {
        var release = DB.Context.Default.Releases_GetReleaseSlim(Application_Id, Release_Number)
            ?? throw new InvalidOperationException($"Release {Release_Number} of application {Application_Id} was not found.");

        this.Build_Id = DB.Builds_CreateBuild(Application_Id, release.Release_Id, this.Build_Number, ParseVariables(Variables_Xml), release.Pipeline_Name, null, this.Build_Id);
        this.Build_Number = DB.Builds_GetBuildById(this.Build_Id)?.Build_Number ?? this.Build_Number;
    }

    private static List<DeploymentVariableEntry> ParseVariables(string xml)
    {
        if (string.IsNullOrEmpty(xml))
            return [];

        return XDocument.Parse(xml).Root.Elements("Variable")
            .Select(v => new DeploymentVariableEntry
            {
                Variable_Name = (string)v.Attribute("Name"),
                ValueType_Code = "S", // Domains.VariableValueType.Scalar
                Variable_Value = PrivobexLib.UTF8Encoding.GetBytes((string)v.Attribute("Value") ?? string.Empty),
                Sensitive_Indicator = YNIndicator.No,
                EvaluateVariables_Indicator = YNIndicator.No
            })
            .ToList();
    }
}
