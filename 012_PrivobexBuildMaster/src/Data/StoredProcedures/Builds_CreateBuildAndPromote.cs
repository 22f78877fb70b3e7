namespace Privobex.BuildMaster.Data.StoredProcedures;

/// <summary>
/// The older Builds_CreateBuild of the oldest build pages: creates a build of the release (as
/// <see cref="Builds_CreateBuild"/> does) and, as its flags say, promotes it to the first stage of its
/// pipeline (the first stage that deploys to PromoteTo_Environment_Id, when one is given) and deploys it
/// there at ExecutionStart_Date, or now.
/// </summary>
public sealed class Builds_CreateBuildAndPromote(int? Application_Id, string Release_Number, string PromoteBuild_Indicator, string StartExecution_Indicator, DateTime? ExecutionStart_Date, string Build_Number, string Variables_Xml, int? PromoteTo_Environment_Id, string Promotion_Comments_Text)
{
    /// <summary>The new build's number, once executed.</summary>
    public string Build_Number { get; private set; } = Build_Number;
    /// <summary>The new build's id, once executed.</summary>
    public int? Build_Id { get; private set; }
    /// <summary>The promotion, once executed, when the build was promoted.</summary>
    public int? Promotion_Id { get; private set; }
    /// <summary>The deployment's execution, once executed, when one was started.</summary>
    public int? Execution_Id { get; private set; }

    public void Execute()
    {
        var create = new Builds_CreateBuild(Application_Id, Release_Number, PromoteBuild_Indicator, StartExecution_Indicator, ExecutionStart_Date, this.Build_Number, Variables_Xml, PromoteTo_Environment_Id, Promotion_Comments_Text, null, null);
        create.Execute();
        this.Build_Id = create.Build_Id;
        this.Build_Number = create.Build_Number;

        if (PromoteBuild_Indicator != Domains.YN.Yes)
            return;

        var build = new DataModels.BuildModel(create.Build_Id.Value);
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
}
