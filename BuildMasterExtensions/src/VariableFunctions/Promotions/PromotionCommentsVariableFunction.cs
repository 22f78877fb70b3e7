/*
 * Returns the comments of one promotion, chosen by stage, build, release and application. Any
 * argument left out is taken from the current context. Values resolve in order: application, then
 * release, then the build, which needs both, then the stage. The build's promotions are then
 * searched by stage name. A value that is neither given nor in context, or a missing promotion,
 * raises an ExecutionFailureException.
 */
using System.ComponentModel;
using Privobex.BuildMaster;
using Privobex.BuildMaster.Data;
using Privobex.BuildMaster.Data.Tables;
using Privobex.ExecutionEngine.Executer;
using Privobex.Extensibility;
using Privobex.Extensibility.VariableFunctions;

namespace Privobex.BuildMaster.Extensibility.VariableFunctions.Promotions;

[ScriptAlias("PromotionComments")]
[Description("Returns the comments for the specified promotion, or the promotion in the current context if values are not specified.")]
[Privobex.Documentation.Example("# Stores comments from the current promotion in a variable\nset $comments = $PromotionComments;")]
[Privobex.Documentation.Example("# Stores comments from the promotion to Production in build 10 of release 1.0.0 of the current application\nset $comments = $PromotionComments(Production, 10, 1.0.0);")]
public sealed class PromotionCommentsVariableFunction : ScalarVariableFunction
{
    [VariableFunctionParameter(0, Optional = true)]
    public string StageName { get; set; }
    [VariableFunctionParameter(1, Optional = true)]
    public string BuildNumber { get; set; }
    [VariableFunctionParameter(2, Optional = true)]
    public string ReleaseNumber { get; set; }
    [VariableFunctionParameter(3, Optional = true)]
    public string ApplicationName { get; set; }

    protected override object EvaluateScalar(IVariableFunctionContext context)
    {
        // This is a direct cast, so a context that is not a BuildMaster context throws
        // InvalidCastException here.
        var bmContext = (IBuildMasterContext)context;

        // A given application name is resolved through the application cache and must exist.
        // Otherwise the context's application id is used, and it must be present.
        int applicationId = !string.IsNullOrEmpty(this.ApplicationName)
            ? (ApplicationCache.GetApplication(this.ApplicationName) ?? throw new ExecutionFailureException($"Cannot evaluate $PromotionComments: application \"{this.ApplicationName}\" not found.")).Application_Id
            : bmContext.ApplicationId ?? throw new ExecutionFailureException("Cannot evaluate $PromotionComments: No application was specified and there is no application in context.");

        // A given release number is used as it stands. Otherwise the context's release id is
        // looked up to get its number.
        string releaseNumber = !string.IsNullOrEmpty(this.ReleaseNumber)
            ? this.ReleaseNumber
            : DB.Releases_GetReleaseSlimById(bmContext.ReleaseId)?.Release_Number ?? throw new ExecutionFailureException("Cannot evaluate $PromotionComments: No release was specified and there is no release in context.");

        // Without a build number, the context build is used. With one, the application, release
        // and build number select the build, and no match leaves null.
        var buildId = string.IsNullOrEmpty(this.BuildNumber)
            ? bmContext.BuildId
            : DB.Builds_GetBuild(applicationId, releaseNumber, this.BuildNumber)?.Build_Id;

        if (buildId is null)
            throw new ExecutionFailureException("Cannot evaluate $PromotionComments: No build was specified and there is no build in context.");

        string stage = !string.IsNullOrEmpty(this.StageName)
            ? this.StageName
            : (bmContext.PipelineStageName ?? throw new ExecutionFailureException("Cannot evaluate $PromotionComments: No pipeline stage was specified and there is no pipeline stage in context."));

        // Stage names are compared ignoring case, and the first matching promotion wins.
        var promotion = DB.Builds_GetPromotions(buildId).FirstOrDefault(p => string.Equals(p.PipelineStage_Name, stage, StringComparison.OrdinalIgnoreCase));

        if (promotion is null)
            throw new ExecutionFailureException($"Cannot evaluate $PromotionComments: No promotion found for {ApplicationCache.GetApplication(applicationId).Application_Name} {releaseNumber} (Build ID={buildId}) {stage}.");

        // A promotion with no comments gives an empty string.
        return promotion.Comments_Text ?? string.Empty;
    }
}
