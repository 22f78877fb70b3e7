/*
 * Deploys one pipeline target of the current promotion as a child execution and waits for it to
 * finish. Inside one transaction it creates the execution and copies the current runtime variables
 * into it. It commits before starting the dispatcher, then waits, reads the final status and turns
 * it into a log entry or an exception.
 */
using System.ComponentModel;
using Privobex.BuildMaster.Data;
using Privobex.BuildMaster.DataModels;
using Privobex.BuildMaster.Extensibility.Operations.BuildMaster;
using static Privobex.BuildMaster.Util;
using Privobex.BuildMaster.Web;
using Privobex.Data;
using Privobex.Diagnostics;
using Privobex.Documentation;
using Privobex.Extensibility;
using Privobex.Extensibility.Operations;
using Privobex.ExecutionEngine.Executer;
using Privobex.Web;

namespace Privobex.BuildMaster.Extensibility.Operations.BuildMaster;

[Undisclosed]
[ScriptAlias("Deploy-Target")]
[ScriptNamespace("BuildMaster", PreferUnqualified = false)]
[Browsable(false)]
// this is hidden because editing the Index/Plan via script could be confusing if executed in the wrong context
public sealed class DeployTargetOperation : ExecuteOperation
{
    /// <summary>
    /// GetDescription shows this value plus one, so an Index of 0 is shown as "Deploy to target 1".
    /// </summary>
    [Required]
    [ScriptAlias("Index")]
    public int Index { get; set; }

    [ScriptAlias("Plan")]
    public string? Plan { get; set; }

    [ScriptAlias("Environment")]
    public string? Environment { get; set; }

    public override async Task ExecuteAsync(IOperationExecutionContext context)
    {
        // The cast throws InvalidCastException unless the context implements IBuildMasterContext,
        // which supplies the PromotionId used below.
        var buildContext = (IBuildMasterContext)context;

        this.LogDebug($"Initiating pipeline target deployment execution: Index = {this.Index}, Plan = {this.Plan}, Environment = {this.Environment ?? "(none)"}");

        int executionId;

        using (var db = new DB.Context())
        {
            // Creating the execution and its variables share one transaction, so both are
            // committed together.
            db.BeginTransaction();

            // ParentExecution_Id ties the new execution to the one running this operation. Calling
            // .Value throws when no id is returned.
            executionId = (await db.Builds_InitiateBuildExecutionAsync(
                Plan: this.Plan,
                PromotionId: buildContext.PromotionId,
                ScheduledDate_Utc: DateTime.UtcNow,
                Environment_Name: this.Environment,
                PipelineTarget_Index: this.Index,
                ParentExecution_Id: context.ExecutionId
            ))!.Value;

            await Util.Variables.CreateDeploymentVariablesAsync(executionId, context.GetRuntimeVariables(), db); // Util named, as the namespace Extensibility.Variables hides its Variables

            db.CommitTransaction();
        }

        this.LogDebug($"Execution #{executionId} created.");

        // The dispatcher is started only after the commit, so the new execution is already stored
        // when it runs.
        Privobex.BuildMaster.API.RunExecuter("Execution Dispatcher", null);

        this.LogInformation($"Waiting for execution #{executionId} to complete...");
        await BuildModel.WaitForExecutionAsync(executionId, context.CancellationToken);

        // The status is read again after the wait. "S" logs completion, "W" logs a warning and "E"
        // logs an error.
        var status = DB.Executions_GetExecution(executionId).ExecutionStatus_Code;
        if (status == "S")
        {
            this.LogInformation($"Execution #{executionId} completed.");
        }
        else if (status == "W")
        {
            this.LogWarning($"Execution #{executionId} completed with warnings.");
        }
        else if (status == "E")
        {
            this.LogError($"Execution #{executionId} failed.");
        }
        else
        {
            // Any other status code is turned into an ExecutionFailureException that carries the
            // code.
            throw new ExecutionFailureException($"Execution #{executionId} had an invalid status: {status}");
        }
    }

    /// <summary>
    /// The raw Index string is parsed with int.Parse and shown one-based; for example, "2" is shown
    /// as target 3.
    /// </summary>
    protected override ExtendedRichDescription GetDescription(IOperationConfiguration config) =>
        new ExtendedRichDescription(
            new RichDescription(
                "Deploy to target ",
                new Hilite((int.Parse(config[nameof(this.Index)]) + 1).ToString())
            )
        );
}
