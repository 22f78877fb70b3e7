using System.Linq;
using System.Xml.Linq;
using Privobex.BuildMaster.Data.TableTypes;
using Privobex.Data;

namespace Privobex.BuildMaster.Data.StoredProcedures;

/// <summary>
/// Creates a build of a release named by its number, with the variables of a
/// &lt;Variables&gt;&lt;Variable Name Value/&gt;&lt;/Variables&gt; document. It runs the same
/// Builds_CreateBuild procedure as <see cref="DB.Builds_CreateBuild"/>, which takes the release id,
/// the variables as rows and the release's pipeline; then, as its flags say, promotes the build to the
/// first stage of its pipeline (the first stage that deploys to PromoteTo_Environment_Id, when one is
/// given) and deploys it there at ExecutionStart_Date, or now.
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
    /// <summary>The promotion, once executed, when the build was promoted.</summary>
    public int? Promotion_Id { get; private set; }
    /// <summary>The deployment's execution, once executed, when one was started.</summary>
    public int? Execution_Id { get; private set; }

    public void Execute()
    {
        var release = DB.Context.Default.Releases_GetReleaseSlim(Application_Id, Release_Number)
            ?? throw new InvalidOperationException($"Release {Release_Number} of application {Application_Id} was not found.");

        this.Build_Id = DB.Builds_CreateBuild(Application_Id, release.Release_Id, this.Build_Number, ParseVariables(Variables_Xml), release.Pipeline_Name, null, this.Build_Id);
        this.Build_Number = DB.Builds_GetBuildById(this.Build_Id)?.Build_Number ?? this.Build_Number;

        if (PromoteBuild_Indicator != Domains.YN.Yes)
            return;

        var build = new DataModels.BuildModel(this.Build_Id.Value);
        var stages = build.Pipeline?.Stages ?? [];
        Privobex.BuildMaster.Pipelines.PipelineStage stage;
        if (PromoteTo_Environment_Id == null)
        {
            stage = stages.FirstOrDefault();
            if (stage == null)
                return;
        }
        else
        {
            var environmentName = DB.Environments_GetEnvironment(PromoteTo_Environment_Id).Environments_Extended.FirstOrDefault()?.Environment_Name;
            stage = stages.FirstOrDefault(s => environmentName != null && s.Targets.Any(t => string.Equals(t.EnvironmentName, environmentName, StringComparison.OrdinalIgnoreCase)))
                ?? throw new InvalidOperationException($"No stage of the build's pipeline deploys to environment {PromoteTo_Environment_Id}.");
        }

        this.Promotion_Id = build.PromoteBuild(stage.Name, Promotion_Comments_Text);
        if (StartExecution_Indicator == Domains.YN.Yes)
            this.Execution_Id = build.DeployBuild(this.Promotion_Id.Value, null, ExecutionStart_Date);
    }
    public void ExecuteNonQuery() => this.Execute();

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
