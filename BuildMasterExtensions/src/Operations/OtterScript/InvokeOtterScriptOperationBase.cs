/*
 * Runs a nested OtterScript on behalf of a derived operation. The subclass supplies the script
 * through CreateNestedScript, and ExecuteAsync seeds its variables, runs it, then copies chosen
 * results back to the caller. Variables are seeded in three passes: declared parameters, then the
 * Variables map, then empty slots for OutputVariables. The nested script is kept in a field so
 * GetProgress can report on it while it runs.
 */
using System.Collections.Immutable;
using System.ComponentModel;
using Privobex.BuildMaster.Extensibility.ScriptingProviders;
using Privobex.Diagnostics;
using Privobex.Documentation;
using Privobex.ExecutionEngine;
using Privobex.ExecutionEngine.Executer;
using Privobex.Extensibility;
using Privobex.Extensibility.Operations;
using Privobex.Extensibility.ScriptLanguages;
using Privobex.Web;

namespace Privobex.BuildMaster.Extensibility.Operations.OtterScript;

[Note("Runtime variables you've defined before executing an Invoke operation will not be visible to the invoked script, and variables that you set within the invoked script will not be available.")]
public abstract class InvokeOtterScriptOperationBase : ExecuteOperation
{
    /// <summary>
    /// Stays null until ExecuteAsync creates the script, so GetProgress returns null before
    /// execution or when no script was produced.
    /// </summary>
    private INestedOtterScript? nested;

    [ScriptAlias("Variables")]
    [DisplayName("Variables")]
    [FieldEditMode(FieldEditMode.Multiline)]
    [Description("Specify parameters to pass in to the script using a map. For example: %(param1: $SomeVariable, param2: @(list,of,items))")]
    public IReadOnlyDictionary<string, RuntimeValue>? InputVariables { get; set; }
    [ScriptAlias("OutputVariables")]
    [DisplayName("Output variables")]
    [Description("Specify variables to capture and set in the calling scope using a list. For example: @(filePath,errorMessage)")]
    public IEnumerable<string>? OutputVariables { get; set; }
    /// <summary>
    /// The base getter returns null and the setter discards values, so operations that do not
    /// override this run with an empty parameter map.
    /// </summary>
    public virtual IReadOnlyDictionary<string, RuntimeValue> Parameters
    {
        get => null!;
        set { }
    }

    public override OperationProgress? GetProgress() => this.nested?.GetProgress();
    public override async Task ExecuteAsync(IOperationExecutionContext context)
    {
        this.nested = this.CreateNestedScript(context);
        // A null script ends execution quietly here, and any logging about why is left to
        // CreateNestedScript.
        if (this.nested is null)
            return;

        var info = OtterScriptLanguage.Parse(this.nested.CompiledScript);
        var inputVars = new Dictionary<RuntimeVariableName, IRuntimeVariable>();
        var parameters = this.Parameters ?? ImmutableDictionary.Create<string, RuntimeValue>();

        foreach (var param in info.Parameters)
        {
            var name = new RuntimeVariableName(param.Name, RuntimeValueType.Scalar);

            // Out parameters start empty. TryAdd keeps an entry already added under the same name
            // rather than replacing it.
            if (param.Usage.HasFlag(ScriptParameterUsage.Out))
            {
                inputVars.TryAdd(name, new NestedRuntimeVariable(name));
                continue;
            }

            // An input parameter takes its supplied Parameters entry first, then its declared
            // default. A required parameter with neither logs an error and returns before the
            // script runs, without throwing, while an optional one is simply left out.
            if (parameters.TryGetValue(param.Name, out var value))
            {
                inputVars[name] = new NestedRuntimeVariable(name, value);
                continue;
            }
            else if (param.DefaultValue is not null)
            {
                inputVars[name] = new NestedRuntimeVariable(name, (RuntimeValue)param.DefaultValue);
                continue;
            }
            else if (!param.Optional)
            {
                this.LogError("Missing required parameter " + param.Name + ".");
                return;
            }
        }

        // Variables entries overwrite same-named parameters. For example, a declared parameter x
        // with Parameters %(x: 1) and Variables %(x: 2) starts the script with x = 2. An invalid
        // name logs an error and stops before execution.
        if (this.InputVariables?.Count > 0)
        {
            foreach (var variable in this.InputVariables)
            {
                RuntimeVariableName name;

                try
                {
                    name = new RuntimeVariableName(variable.Key, RuntimeValueType.Scalar);
                }
                catch (Exception ex)
                {
                    this.LogError($"Invalid variable name \"{variable.Key}\" specified in AdditionalVariables argument: {ex.Message}");
                    return;
                }

                inputVars[name] = new NestedRuntimeVariable(name, variable.Value);
            }
        }

        // Output names are matched case-insensitively, so listing both "Result" and "result"
        // creates one slot.
        var outputVars = (this.OutputVariables ?? []).ToHashSet(StringComparer.OrdinalIgnoreCase);
        if (outputVars.Count > 0)
        {
            foreach (var variable in outputVars)
            {
                RuntimeVariableName name;
                try
                {
                    name = new RuntimeVariableName(variable, RuntimeValueType.Scalar);
                }
                catch (Exception ex)
                {
                    this.LogError($"Invalid variable name \"{variable}\" specified in CaptureOutputVariables argument: {ex.Message}");
                    return;
                }

                // TryAdd keeps any value already seeded, so a name that is both an input and an
                // output starts with its input value.
                inputVars.TryAdd(name, new NestedRuntimeVariable(name));
            }
        }

        this.nested.SetAdditionalVariables(inputVars);
        var exitCode = await this.nested.ExecuteAsync(context.CancellationToken);
        // Warning and Error only log, so outputs are still copied back after an Error. Fault
        // throws and skips the copy, and other statuses pass silently.
        switch (exitCode)
        {
            case ExecutionStatus.Warning:
                this.LogWarning("Nested execution returned with a warning status.");
                break;
            case ExecutionStatus.Error:
                this.LogError("Nested execution returned with a error status.");
                break;
            case ExecutionStatus.Fault:
                throw new ExecutionFailureException("Nested execution returned with a Fault status.");
        }

        // Only names listed in OutputVariables reach the caller's scope, so an Out parameter not
        // also listed stays inside the nested run. An output the script never set is written back
        // as a default RuntimeValue.
        foreach (var variable in inputVars.Values.Where(v => outputVars.Contains(v.Name.Name)))
        {
            context.SetVariableValue(variable.Name, variable.GetValue());
        }
    }

    protected abstract INestedOtterScript? CreateNestedScript(IOperationExecutionContext context);

    private sealed class NestedRuntimeVariable(RuntimeVariableName name, RuntimeValue? initialValue = null) : ISettableRuntimeVariable
    {
        private readonly object syncLock = new();
        private RuntimeValue? value = initialValue;

        public RuntimeVariableName Name { get; } = name;

        public RuntimeValue GetValue() => this.value ?? default;
        public void SetValue(RuntimeValue value)
        {
            lock (this.syncLock)
            {
                // Once a value exists, assigning one of a different ValueType throws
                // ArgumentException, for example a list into a scalar-valued slot. The lock makes
                // the check and the write one step for concurrent setters.
                if (this.value != null && value.ValueType != this.value.Value.ValueType)
                {
                    throw new ArgumentException($"Cannot assign a {value.ValueType} value to a {this.value.Value.ValueType} variable.");
                }

                this.value = value;
            }
        }
    }
}
