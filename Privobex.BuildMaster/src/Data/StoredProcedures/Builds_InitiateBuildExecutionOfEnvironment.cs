using System.Xml.Linq;

namespace Privobex.BuildMaster.Data.StoredProcedures;

/// <summary>
/// The older Builds_InitiateBuildExecution, by application, release and build number and an environment:
/// deploys the build's latest promotion to that environment (its latest promotion when the environment
/// is null) again, at Start_Date or now, with the variables of a
/// &lt;Variables&gt;&lt;Variable Name Value/&gt;&lt;/Variables&gt; document. A stage's plan always runs
/// from its start here, so resuming from the last failed action is refused.
/// </summary>
public sealed class Builds_InitiateBuildExecutionOfEnvironment(int? Application_Id, string Release_Number, string Build_Number, int? Environment_Id, DateTime? Start_Date, string ResumeFromFailedAction_Indicator, string Variables_Xml, int? Execution_Id)
{
    /// <summary>The promotion deployed again, once executed.</summary>
    public int? Promotion_Id { get; private set; }
    /// <summary>The new execution's id, once executed.</summary>
    public int? Execution_Id { get; private set; } = Execution_Id;

    public int? Execute()
    {
        if (ResumeFromFailedAction_Indicator == Domains.YN.Yes)
            throw new NotSupportedException("Resuming from the last failed action is not supported: a stage's deployment plan runs from its start.");

        var promotion = new Builds_GetPromotionOfEnvironment(Application_Id, Release_Number, Build_Number, Environment_Id).Execute().FirstOrDefault()
            ?? throw new InvalidOperationException($"Build {Build_Number} of release {Release_Number} has no promotion to deploy again.");

        var variables = string.IsNullOrEmpty(Variables_Xml)
            ? null
            : XDocument.Parse(Variables_Xml).Root.Elements("Variable").ToDictionary(v => (string)v.Attribute("Name"), v => (string)v.Attribute("Value") ?? string.Empty, StringComparer.OrdinalIgnoreCase);

        this.Promotion_Id = promotion.Promotion_Id;
        this.Execution_Id = new DataModels.BuildModel(promotion.Build_Id).DeployBuild(promotion.Promotion_Id, variables, Start_Date);
        return this.Execution_Id;
    }
    public void ExecuteNonQuery() => this.Execute();
}
