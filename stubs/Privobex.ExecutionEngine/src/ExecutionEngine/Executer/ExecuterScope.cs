// Replacement for the maker's Privobex.ExecutionEngine library: only the members this product calls.
using System;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;

namespace Privobex.ExecutionEngine.Executer
{
    /// <summary>The scope of one block while it runs: its variables and block properties, chained to the enclosing block's.</summary>
    internal sealed class ExecuterScope : IExecuterContext
    {
        private readonly Dictionary<RuntimeVariableName, IRuntimeVariable> variables = new Dictionary<RuntimeVariableName, IRuntimeVariable>();
        private readonly Dictionary<string, string> contextValues = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);

        public ExecuterScope(ScriptExecuter executer, ExecuterScope parent, StatusFrame frame)
        {
            this.Executer = executer;
            this.Parent = parent;
            this.Frame = frame ?? parent?.Frame ?? new StatusFrame();
            this.CurrentScope = parent?.CurrentScope;
            this.CaughtFailure = parent?.CaughtFailure;
        }

        public ScriptExecuter Executer { get; }
        public ExecuterScope Parent { get; }
        /// <summary>Where this block's worst status is kept (a try block has its own).</summary>
        public StatusFrame Frame { get; }
        public ActiveNamedScope CurrentScope { get; set; }
        /// <summary>Inside a catch block: the failure being handled, for "throw;".</summary>
        public ScriptFailure CaughtFailure { get; set; }
        public CancellationToken CancellationToken => this.Executer.CancellationToken;

        public void SetContextValue(string contextType, string value) => this.contextValues[contextType] = value;
        public string GetContextValue(string contextType)
        {
            for (var scope = this; scope != null; scope = scope.Parent)
            {
                if (scope.contextValues.TryGetValue(contextType, out var value))
                    return value;
            }
            return null;
        }

        public IRuntimeVariable TryGetVariable(RuntimeVariableName name)
        {
            for (var scope = this; scope != null; scope = scope.Parent)
            {
                lock (scope.variables)
                {
                    if (scope.variables.TryGetValue(name, out var variable))
                        return variable;
                }
            }
            return null;
        }

        public IEnumerable<IRuntimeVariable> GetVariables()
        {
            var visible = new Dictionary<RuntimeVariableName, IRuntimeVariable>();
            for (var scope = this; scope != null; scope = scope.Parent)
            {
                lock (scope.variables)
                {
                    foreach (var variable in scope.variables.Values)
                    {
                        if (!visible.ContainsKey(variable.Name))
                            visible.Add(variable.Name, variable);
                    }
                }
            }
            return visible.Values;
        }

        public void AddVariable(IRuntimeVariable variable)
        {
            lock (this.variables)
                this.variables[variable.Name] = variable;
        }

        /// <summary>Creates (or replaces) the variable in this scope.</summary>
        public void SetLocalVariableValue(RuntimeVariableName name, RuntimeValue value)
        {
            lock (this.variables)
            {
                if (this.variables.TryGetValue(name, out var existing) && existing is ISettableRuntimeVariable settable)
                    SetValue(settable, value);
                else
                    this.variables[name] = new RuntimeVariable(name, value);
            }
        }

        public void SetVariableValue(RuntimeVariableName variableName, RuntimeValue value)
        {
            if (variableName == null)
                throw new ArgumentNullException(nameof(variableName));
            var existing = this.TryGetVariable(variableName);
            if (existing == null)
                this.SetLocalVariableValue(variableName, value);
            else if (existing is ISettableRuntimeVariable settable)
                SetValue(settable, value);
            else
                throw new ExecutionFailureException($"Variable {variableName} cannot be changed.");
        }

        private static void SetValue(ISettableRuntimeVariable variable, RuntimeValue value)
        {
            try
            {
                variable.SetValue(value);
            }
            catch (ArgumentException ex)
            {
                throw new ExecutionFailureException(ex.Message, ex);
            }
        }

        public RuntimeValue? TryGetVariableValue(RuntimeVariableName variableName)
        {
            var variable = this.TryGetVariable(variableName);
            if (variable != null)
                return variable.GetValue();
            return this.Executer.Host.TryGetVariableValue(variableName, this);
        }

        public ValueTask<RuntimeValue?> TryEvaluateFunctionAsync(RuntimeVariableName functionName, IList<RuntimeValue> arguments) => this.Executer.Host.TryEvaluateFunctionAsync(functionName, arguments, this);

        public void Log(LogLevel level, string message)
        {
            this.Executer.Host.Log(this, level, message);
            if (level == LogLevel.Warning)
                this.Frame.Raise(ExecutionStatus.Warning);
            else if (level == LogLevel.Error)
                this.Frame.Raise(ExecutionStatus.Error);
        }
    }

    /// <summary>The worst status met so far in a run or in a try block.</summary>
    internal sealed class StatusFrame
    {
        private int status;

        public ExecutionStatus Status => (ExecutionStatus)Volatile.Read(ref this.status);

        public void Raise(ExecutionStatus value)
        {
            int current;
            while ((int)value > (current = Volatile.Read(ref this.status)))
            {
                if (Interlocked.CompareExchange(ref this.status, (int)value, current) == current)
                    return;
            }
        }
    }

    /// <summary>Unwinds the run after a failure that has already been logged.</summary>
    internal sealed class ScriptFailure : Exception
    {
        public ScriptFailure(ExecutionStatus status, string message)
            : base(message)
        {
            this.Status = status;
        }

        public ExecutionStatus Status { get; }
    }
}
