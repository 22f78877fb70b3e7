/*
 * Runs a loaded script or module as a nested execution inside the current operation and copies
 * chosen variables back to the caller. ExecutePlanAsync runs a whole plan, while
 * ExecuteModuleAsync takes the first template in the plan, binds its parameters and runs only its
 * body. Both build one dictionary of nested variables: it is seeded with caller-supplied values,
 * and an empty slot is added for each name to capture. After the run, only the slots whose names
 * are in the capture set are written into the caller's context. The nested field holds the most
 * recently started execution so GetProgress can report on it, and GetPlanAsync and GetModuleAsync
 * fetch raw script bytes for the current application.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Privobex.BuildMaster.Execution;
using Privobex.BuildMaster.Rafts;
using Privobex.Diagnostics;
using Privobex.Documentation;
using Privobex.ExecutionEngine;
using Privobex.ExecutionEngine.Executer;
using Privobex.Extensibility.Operations;
using Privobex.Extensibility.RaftRepositories;

#nullable enable

namespace Privobex.BuildMaster.Extensibility.Operations.BuildMaster;

[Note("Runtime variables you've defined before executing an Invoke operation will not be visible to the invoked script, and variables that you set within the invoked script will not be available.")]
public abstract class InvokeScriptOperationBase : ExecuteOperation
{
    /// <summary>
    /// Volatile so that a read in GetProgress sees the latest execution assigned by either Execute
    /// method; it stays null until one has been created.
    /// </summary>
    private volatile INestedExecution? nested;

    public override OperationProgress? GetProgress()
    {
        // Returns null before any nested execution exists.
        return this.nested?.GetProgress();
    }

    protected async Task ExecutePlanAsync(ScopedStatementBlock plan, IOperationExecutionContext context, IDictionary<string, RuntimeValue>? additionalVariables, IEnumerable<string>? captureOutputVariables)
    {
        // The cast requires the context to implement IBuildMasterExecutionContext, or an
        // InvalidCastException is thrown before anything runs.
        var nested = ((IBuildMasterExecutionContext)context).CreateNestedExecution(plan);
        this.nested = nested;

        var nestedVars = new Dictionary<RuntimeVariableName, IRuntimeVariable>();
        // A null dictionary makes the comparison false, so both null and empty input skip the
        // loop.
        if (additionalVariables?.Count > 0)
        {
            foreach (var variable in additionalVariables)
            {
                RuntimeVariableName name;
                try
                {
                    name = new RuntimeVariableName(variable.Key, RuntimeValueType.Scalar);
                }
                catch (Exception ex)
                {
                    // Any invalid name aborts the whole call before the plan runs: only an error
                    // is logged, with no exception and no variables copied back.
                    LogSink.LogError(this, "Invalid variable name \"" + variable.Key + "\" specified in AdditionalVariables argument: " + ex.Message);
                    return;
                }

                // Indexer assignment, so if two keys produce the same variable name the later
                // value wins.
                nestedVars[name] = new NestedRuntimeVariable(name, variable.Value);
            }
        }

        // The set is case-insensitive, so "Result" and "result" collapse to one entry and are
        // matched case-insensitively when copying back.
        var outputVars = (captureOutputVariables ?? Enumerable.Empty<string>())
            .ToHashSet(StringComparer.OrdinalIgnoreCase);
        if (outputVars.Count > 0)
        {
            foreach (var captured in outputVars)
            {
                RuntimeVariableName name;
                try
                {
                    name = new RuntimeVariableName(captured, RuntimeValueType.Scalar);
                }
                catch (Exception ex)
                {
                    LogSink.LogError(this, "Invalid variable name \"" + captured + "\" specified in CaptureOutputVariables argument: " + ex.Message);
                    return;
                }

                // A name already seeded as an input keeps its supplied value as its starting value
                // instead of being reset to empty.
                if (!nestedVars.ContainsKey(name))
                    nestedVars.Add(name, new NestedRuntimeVariable(name));
            }
        }

        // Variables must be attached before ExecuteAsync so the nested run can read and write
        // them.
        nested.SetAdditionalVariables(nestedVars);
        // Forwards cancellation of the outer operation to the nested execution; the registration
        // is removed when the method exits.
        using var registration = context.CancellationToken.Register(nested.Cancel);

        var status = await nested.ExecuteAsync();
        // Warning and Error are only logged and the outputs are still copied; Fault throws, so
        // nothing is copied back. Any other status does nothing here.
        switch (status)
        {
            case ExecutionStatus.Warning:
                LogSink.LogWarning(this, "Nested execution returned with a warning status.");
                break;
            case ExecutionStatus.Error:
                LogSink.LogError(this, "Nested execution returned with a error status.");
                break;
            case ExecutionStatus.Fault:
                throw new ExecutionFailureException("Nested execution returned with a Fault status.");
        }

        // copy nested variables into context
        foreach (var variable in nestedVars.Values.Where(v => outputVars.Contains(v.Name.Name)))
        {
            // Values are read from the same objects the nested run wrote into, which is how
            // results cross back into the caller's scope.
            context.SetVariableValue(variable.Name, variable.GetValue());
        }
    }
    /// <summary>
    /// Runs the body of the first template in the plan as a module: supplied arguments take
    /// precedence, then out parameters get empty slots, then defaults are used; a required
    /// parameter with no value stops the call.
    /// </summary>
    protected async Task ExecuteModuleAsync(ScopedStatementBlock plan, IOperationExecutionContext context, IDictionary<string, RuntimeValue>? arguments, IEnumerable<string>? captureOutputArguments)
    {
        // Picks the first template in the dictionary's enumeration order; a plan with no templates
        // logs an error and returns.
        var module = plan.Templates.Values.FirstOrDefault();
        if (module == null)
        {
            this.LogError("Module not defined in specified script.");
            return;
        }

        var nestedVars = new Dictionary<RuntimeVariableName, IRuntimeVariable>();
        if (arguments?.Count > 0)
        {
            foreach (var argument in arguments)
            {
                RuntimeVariableName name;
                try
                {
                    name = new RuntimeVariableName(argument.Key, RuntimeValueType.Scalar);
                }
                catch (Exception ex)
                {
                    LogSink.LogError(this, "Invalid variable name \"" + argument.Key + "\" specified in AdditionalVariables argument: " + ex.Message);
                    return;
                }

                nestedVars[name] = new NestedRuntimeVariable(name, argument.Value);
            }
        }

        foreach (var arg in module.Parameters.Values)
        {
            // A supplied argument overrides both the out-slot and the default for that parameter.
            if (nestedVars.ContainsKey(arg.Name))
                continue;

            if (arg.IsOut)
            {
                nestedVars.Add(arg.Name, new NestedRuntimeVariable(arg.Name));
            }
            else if (arg.DefaultValue == null)
            {
                // Stops before anything runs when a parameter has neither a supplied value nor a
                // default.
                this.LogError($"Missing required template argument \"{arg.Name.Name}\".");
                return;
            }
            else
            {
                // Defaults are expanded against the caller's context, not the nested one.
                nestedVars.Add(arg.Name, new NestedRuntimeVariable(arg.Name, await context.ExpandVariablesAsync(arg.DefaultValue)));
            }
        }

        var outputVars = (captureOutputArguments ?? Enumerable.Empty<string>())
            .ToHashSet(StringComparer.OrdinalIgnoreCase);
        if (outputVars.Count > 0)
        {
            foreach (var captured in outputVars)
            {
                RuntimeVariableName name;
                try
                {
                    name = new RuntimeVariableName(captured, RuntimeValueType.Scalar);
                }
                catch (Exception ex)
                {
                    LogSink.LogError(this, $"Invalid argument name \"{captured}\" specified in CaptureOutputArguments argument: {ex.Message}");
                    return;
                }

                if (!nestedVars.ContainsKey(name))
                    nestedVars.Add(name, new NestedRuntimeVariable(name));
            }
        }

        // Only the module's body statements are executed, wrapped in a new scoped block.
        var nestedPlan = new ScopedStatementBlock(module.Body.Statements);
        var nested = ((IBuildMasterExecutionContext)context).CreateNestedExecution(nestedPlan);
        nested.SetAdditionalVariables(nestedVars);
        this.nested = nested;
        using var registration = context.CancellationToken.Register(nested.Cancel);

        // The returned status is not examined here, so captured outputs are copied whatever the
        // outcome.
        await nested.ExecuteAsync();

        // copy output vars back to our context
        foreach (var variable in nestedVars.Values.Where(v => outputVars.Contains(v.Name.Name)))
        {
            context.SetVariableValue(variable.Name, variable.GetValue());
        }
    }


    protected Task<byte[]?> GetPlanAsync(string planName, IOperationExecutionContext context)
    {
        return this.GetPlanAsync(planName, context, RaftItemType.DeploymentPlan);
    }
    protected Task<byte[]?> GetModuleAsync(string planName, IOperationExecutionContext context)
    {
        return this.GetPlanAsync(planName, context, RaftItemType.Module);
    }

    /// <summary>
    /// Casts the context to IBuildMasterContext to get the application id. A missing item logs an
    /// error naming it as "module" or "script" and returns null; otherwise it returns the item's
    /// full content. The item source is disposed when the method returns.
    /// </summary>
    private async Task<byte[]?> GetPlanAsync(string planName, IOperationExecutionContext context, RaftItemType planType)
    {
        var pipelineContext = (IBuildMasterContext)context;

        using var raftItems = new RaftItemSource();

        var uri = await raftItems.GetItemAsync(planType, (ApplicationId)pipelineContext.ApplicationId, planName).ConfigureAwait(false);
        if (!uri.Exists)
        {
            LogSink.LogError(this, $"Could not load {(planType == RaftItemType.Module ? "module" : "script")} \"{planName}\": {uri.Error}");
            return null;
        }

        return uri.Item.ReadAllBytes();
    }
}
