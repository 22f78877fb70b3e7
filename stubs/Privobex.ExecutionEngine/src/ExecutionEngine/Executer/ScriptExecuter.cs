// Replacement for the maker's Privobex.ExecutionEngine library: only the members this product calls.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Privobex.ExecutionEngine.Parser.Processor;
using Privobex.ExecutionEngine.Variables;

namespace Privobex.ExecutionEngine.Executer
{
    /// <summary>
    /// Runs a compiled plan: its statements in order, each operation looked up by name through the
    /// <see cref="ExecutionHost"/> and run with its statement; blocks open scopes of their own. A failed
    /// statement (an operation returning Error or throwing, <c>fail;</c>, an unknown variable, ...) stops
    /// its block and those around it up to the nearest try/catch; the run then ends with Error status.
    /// </summary>
    public sealed class ScriptExecuter
    {
        private readonly ScopedStatementBlock script;
        private readonly List<IRuntimeVariable> additionalVariables = new List<IRuntimeVariable>();
        private readonly List<PendingBlock> pending = new List<PendingBlock>();
        private StatusFrame rootFrame;

        public ScriptExecuter(ScopedStatementBlock script, ExecutionHost host)
        {
            this.script = script ?? throw new ArgumentNullException(nameof(script));
            this.Host = host ?? throw new ArgumentNullException(nameof(host));
        }

        public ExecutionHost Host { get; }
        public CancellationToken CancellationToken { get; private set; }
        /// <summary>The worst status of the run so far.</summary>
        public ExecutionStatus Status => this.rootFrame?.Status ?? ExecutionStatus.Normal;

        /// <summary>Variables the plan starts with (in its outermost scope); settable ones receive what the plan assigns to them.</summary>
        public void SetAdditionalVariables(IEnumerable<IRuntimeVariable> variables)
        {
            this.additionalVariables.Clear();
            this.additionalVariables.AddRange(variables ?? Enumerable.Empty<IRuntimeVariable>());
        }

        public async Task<ExecutionStatus> ExecuteAsync(CancellationToken cancellationToken = default)
        {
            this.CancellationToken = cancellationToken;
            this.rootFrame = new StatusFrame();
            var root = new ExecuterScope(this, null, this.rootFrame);
            foreach (var variable in this.additionalVariables)
                root.AddVariable(variable);

            try
            {
                await this.ExecuteStatementsAsync(this.script, root).ConfigureAwait(false);
                await this.AwaitPendingAsync(root, null).ConfigureAwait(false);
            }
            catch (ScriptFailure failure)
            {
                this.rootFrame.Raise(failure.Status);
                await this.DrainPendingAsync().ConfigureAwait(false);
            }
            catch (OperationCanceledException) when (cancellationToken.IsCancellationRequested)
            {
                root.Log(LogLevel.Error, "Execution was canceled.");
                await this.DrainPendingAsync().ConfigureAwait(false);
            }
            return this.rootFrame.Status;
        }

        private async Task ExecuteStatementsAsync(ScopedStatementBlock block, ExecuterScope scope)
        {
            foreach (var statement in block.Statements)
            {
                scope.CancellationToken.ThrowIfCancellationRequested();
                if (statement is BlockStatement || statement is PredicateStatement || statement is TryStatement)
                    await this.ExecuteDescribedAsync(statement, scope).ConfigureAwait(false);
                else
                    await this.ExecuteStatementAsync(statement, scope).ConfigureAwait(false);
            }
        }

        /// <summary>Runs a block statement inside a named scope when it has a description.</summary>
        private async Task ExecuteDescribedAsync(Statement statement, ExecuterScope scope)
        {
            if (string.IsNullOrWhiteSpace(statement.Description))
            {
                await this.ExecuteStatementAsync(statement, scope).ConfigureAwait(false);
                return;
            }

            var named = new ActiveNamedScope(statement.Description.Split('\n')[0].Trim(), scope.CurrentScope);
            var inner = new ExecuterScope(this, scope, null) { CurrentScope = named };
            this.Host.BeginScope(inner, named);
            var frameBefore = scope.Frame.Status;
            try
            {
                await this.ExecuteStatementAsync(statement, inner).ConfigureAwait(false);
                named.Status = scope.Frame.Status > frameBefore ? scope.Frame.Status : ExecutionStatus.Normal;
            }
            catch (ScriptFailure failure)
            {
                named.Status = failure.Status;
                throw;
            }
            finally
            {
                named.EndTime = DateTime.UtcNow;
                this.Host.EndScope(inner, named);
            }
        }

        private Task ExecuteStatementAsync(Statement statement, ExecuterScope scope)
        {
            switch (statement)
            {
                case ActionStatement action:
                    return this.ExecuteActionAsync(action, scope);
                case LogStatement log:
                    return this.ExecuteLogAsync(log, scope);
                case AssignVariableStatement assign:
                    return this.ExecuteAssignAsync(assign.VariableName, assign.VariableValue, assign.Mode == VariableAssignmentMode.Override ? scope : null, scope);
                case DeclareGlobalStatement global:
                    return this.ExecuteAssignAsync(global.VariableName, global.VariableValue, Root(scope), scope);
                case AnonymousBlockStatement block:
                    return this.ExecuteStatementsAsync(block.Body, new ExecuterScope(this, scope, null));
                case SetContextStatement context:
                    return this.ExecuteSetContextAsync(context, scope);
                case ContextIterationStatement iteration:
                    return this.ExecuteContextIterationAsync(iteration, scope);
                case IterationBlockStatement iteration:
                    return this.ExecuteIterationAsync(iteration, scope);
                case ExecutionDirectiveStatement directive:
                    return this.ExecuteDirectiveAsync(directive, scope);
                case PredicateStatement predicate:
                    return this.ExecutePredicateAsync(predicate, scope);
                case TryStatement tryStatement:
                    return this.ExecuteTryAsync(tryStatement, scope);
                case CallTemplateStatement call:
                    return this.ExecuteCallAsync(call, scope);
                case AwaitStatement awaitStatement:
                    return this.AwaitPendingAsync(scope, awaitStatement.Token);
                case WarnStatement _:
                    scope.Frame.Raise(ExecutionStatus.Warning);
                    return Task.CompletedTask;
                case ErrorStatement _:
                    scope.Frame.Raise(ExecutionStatus.Error);
                    return Task.CompletedTask;
                case FailStatement _:
                    throw new ScriptFailure(ExecutionStatus.Error, "fail");
                case ThrowStatement _:
                    throw scope.CaughtFailure ?? new ScriptFailure(ExecutionStatus.Error, "throw");
                default:
                    throw this.Fail(scope, ExecutionStatus.Fault, $"Statement {statement.GetType().Name} cannot be run.");
            }
        }

        private async Task ExecuteActionAsync(ActionStatement action, ExecuterScope scope)
        {
            var operation = this.Host.TryGetOperation(action.ActionName) ?? throw this.Fail(scope, ExecutionStatus.Error, $"Unknown operation \"{action.ActionName.FullName}\".");
            ExecutionStatus status;
            try
            {
                status = await operation.ExecuteAsync(action, scope).ConfigureAwait(false);
            }
            catch (Exception ex) when (!(ex is ScriptFailure) && !(ex is OperationCanceledException && scope.CancellationToken.IsCancellationRequested))
            {
                throw this.Fail(scope, ex);
            }

            scope.Frame.Raise(status);
            if (status >= ExecutionStatus.Error)
                throw new ScriptFailure(status, $"Operation \"{action.ActionName.FullName}\" failed.");
        }

        private async Task ExecuteLogAsync(LogStatement log, ExecuterScope scope)
        {
            var message = await this.EvaluateAsync(log.Message, scope).ConfigureAwait(false);
            scope.Log(log.Level, message.ToString());
        }

        /// <summary>Assigns in <paramref name="target"/> when given, otherwise where the variable already is (or in the current scope).</summary>
        private async Task ExecuteAssignAsync(RuntimeVariableName name, string valueText, ExecuterScope target, ExecuterScope scope)
        {
            var value = await this.EvaluateAsync(valueText, scope).ConfigureAwait(false);
            if (value.ValueType != name.Type)
                throw this.Fail(scope, ExecutionStatus.Error, $"Cannot assign a {value.ValueType.ToString().ToLowerInvariant()} value to {name}.");
            try
            {
                if (target != null)
                    target.SetLocalVariableValue(name, value);
                else
                    scope.SetVariableValue(name, value);
            }
            catch (ExecutionFailureException ex)
            {
                throw this.Fail(scope, ex);
            }
        }

        private async Task ExecuteSetContextAsync(SetContextStatement statement, ExecuterScope scope)
        {
            var value = await this.EvaluateScalarAsync(statement.ContextValue, scope).ConfigureAwait(false);
            var inner = new ExecuterScope(this, scope, null);
            inner.SetContextValue(statement.ContextType, value);
            await this.ExecuteStatementsAsync(statement.Body, inner).ConfigureAwait(false);
        }

        private async Task ExecuteContextIterationAsync(ContextIterationStatement statement, ExecuterScope scope)
        {
            foreach (var item in await this.EvaluateItemsAsync(statement.Source, scope).ConfigureAwait(false))
            {
                var inner = new ExecuterScope(this, scope, null);
                inner.SetContextValue(statement.ContextType, item.ToString());
                await this.ExecuteStatementsAsync(statement.Body, inner).ConfigureAwait(false);
            }
        }

        private async Task ExecuteIterationAsync(IterationBlockStatement statement, ExecuterScope scope)
        {
            foreach (var item in await this.EvaluateItemsAsync(statement.Source, scope).ConfigureAwait(false))
            {
                if (item.ValueType != statement.IteratorVariable.Type)
                    throw this.Fail(scope, ExecutionStatus.Error, $"Cannot assign a {item.ValueType.ToString().ToLowerInvariant()} item to {statement.IteratorVariable}.");
                var inner = new ExecuterScope(this, scope, null);
                inner.SetLocalVariableValue(statement.IteratorVariable, item);
                await this.ExecuteStatementsAsync(statement.Body, inner).ConfigureAwait(false);
            }
        }

        private async Task ExecuteDirectiveAsync(ExecutionDirectiveStatement statement, ExecuterScope scope)
        {
            var flags = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
            foreach (var flag in statement.Flags)
                flags[flag.Key] = await this.EvaluateScalarAsync(flag.Value, scope).ConfigureAwait(false);

            int retries = 0;
            if (flags.TryGetValue("retry", out var retryText) && (!int.TryParse(retryText, NumberStyles.Integer, CultureInfo.InvariantCulture, out retries) || retries < 0))
                throw this.Fail(scope, ExecutionStatus.Error, $"Invalid retry count \"{retryText}\".");

            Task run()
            {
                var inner = new ExecuterScope(this, scope, null);
                foreach (var flag in flags)
                    inner.SetContextValue(flag.Key, flag.Value);
                return retries > 0 ? this.ExecuteWithRetryAsync(statement.Body, inner, retries) : this.ExecuteStatementsAsync(statement.Body, inner);
            }

            if (flags.TryGetValue("async", out var token))
            {
                var frame = new StatusFrame();
                var task = Task.Run(async () =>
                {
                    var inner = new ExecuterScope(this, scope, frame);
                    foreach (var flag in flags)
                        inner.SetContextValue(flag.Key, flag.Value);
                    if (retries > 0)
                        await this.ExecuteWithRetryAsync(statement.Body, inner, retries).ConfigureAwait(false);
                    else
                        await this.ExecuteStatementsAsync(statement.Body, inner).ConfigureAwait(false);
                });
                lock (this.pending)
                    this.pending.Add(new PendingBlock(string.Equals(token, "true", StringComparison.OrdinalIgnoreCase) ? null : token, task, frame));
                return;
            }

            await run().ConfigureAwait(false);
        }

        private async Task ExecuteWithRetryAsync(ScopedStatementBlock body, ExecuterScope scope, int retries)
        {
            for (int attempt = 0; ; attempt++)
            {
                var frame = new StatusFrame();
                try
                {
                    await this.ExecuteStatementsAsync(body, new ExecuterScope(this, scope, frame)).ConfigureAwait(false);
                    scope.Frame.Raise(frame.Status);
                    return;
                }
                catch (ScriptFailure) when (attempt < retries && !scope.CancellationToken.IsCancellationRequested)
                {
                    this.Host.Log(scope, LogLevel.Warning, $"The block failed; retrying ({attempt + 1} of {retries})...");
                    scope.Frame.Raise(ExecutionStatus.Warning);
                }
            }
        }

        private async Task ExecutePredicateAsync(PredicateStatement statement, ExecuterScope scope)
        {
            bool result = await this.TestAsync(statement.Predicate, scope).ConfigureAwait(false);
            await this.ExecuteStatementsAsync(result ? statement.TrueBlock : statement.FalseBlock, new ExecuterScope(this, scope, null)).ConfigureAwait(false);
        }

        private async Task<bool> TestAsync(Predicate predicate, ExecuterScope scope)
        {
            switch (predicate)
            {
                case TruePredicate p:
                    var value = await this.EvaluateAsync(p.Value, scope).ConfigureAwait(false);
                    return value.AsBoolean() ?? throw this.Fail(scope, ExecutionStatus.Error, $"\"{value}\" ({p.Value}) is neither true nor false.");
                case EqualityPredicate p:
                    return await this.CompareAsync(p.Value1, p.Value2, scope).ConfigureAwait(false);
                case InequalityPredicate p:
                    return !await this.CompareAsync(p.Value1, p.Value2, scope).ConfigureAwait(false);
                case NotPredicate p:
                    return !await this.TestAsync(p.Value, scope).ConfigureAwait(false);
                case AndPredicate p:
                    foreach (var item in p.Values)
                    {
                        if (!await this.TestAsync(item, scope).ConfigureAwait(false))
                            return false;
                    }
                    return true;
                case OrPredicate p:
                    foreach (var item in p.Values)
                    {
                        if (await this.TestAsync(item, scope).ConfigureAwait(false))
                            return true;
                    }
                    return false;
                default:
                    throw this.Fail(scope, ExecutionStatus.Fault, $"Condition {predicate.GetType().Name} cannot be tested.");
            }
        }

        private async Task<bool> CompareAsync(string text1, string text2, ExecuterScope scope)
        {
            var value1 = await this.EvaluateAsync(text1, scope).ConfigureAwait(false);
            var value2 = await this.EvaluateAsync(text2, scope).ConfigureAwait(false);
            return string.Equals(value1.ToString(), value2.ToString(), StringComparison.OrdinalIgnoreCase);
        }

        private async Task ExecuteTryAsync(TryStatement statement, ExecuterScope scope)
        {
            var frame = new StatusFrame();
            try
            {
                await this.ExecuteStatementsAsync(statement.TryBlock, new ExecuterScope(this, scope, frame)).ConfigureAwait(false);
                scope.Frame.Raise(frame.Status);
                return;
            }
            catch (ScriptFailure failure) when (!scope.CancellationToken.IsCancellationRequested)
            {
                var inner = new ExecuterScope(this, scope, null) { CaughtFailure = failure };
                await this.ExecuteStatementsAsync(statement.CatchBlock, inner).ConfigureAwait(false);
            }
        }

        private async Task ExecuteCallAsync(CallTemplateStatement call, ExecuterScope scope)
        {
            NamedTemplate template = null;
            if (call.TemplateName.Namespace == null)
                this.script.Templates.TryGetValue(call.TemplateName.Name, out template);
            template = template ?? this.Host.TryGetTemplate(call.TemplateName) ?? throw this.Fail(scope, ExecutionStatus.Error, $"Unknown module \"{call.TemplateName.FullName}\".");

            foreach (var name in call.Arguments.Keys.Concat(call.OutArguments.Keys))
            {
                if (!template.Parameters.ContainsKey(name))
                    throw this.Fail(scope, ExecutionStatus.Error, $"Module \"{template.Name}\" has no argument \"{name}\".");
            }

            // A module sees only its arguments (and the product's variables), not the caller's variables.
            var moduleScope = new ExecuterScope(this, null, scope.Frame) { CurrentScope = scope.CurrentScope };
            foreach (var parameter in template.Parameters.Values)
            {
                if (parameter.IsOut)
                {
                    moduleScope.AddVariable(new RuntimeVariable(parameter.Name, parameter.Name.Type == RuntimeValueType.Scalar ? new RuntimeValue(string.Empty) : parameter.Name.Type == RuntimeValueType.Vector ? new RuntimeValue(Enumerable.Empty<RuntimeValue>()) : new RuntimeValue(Enumerable.Empty<KeyValuePair<string, RuntimeValue>>())));
                    continue;
                }

                RuntimeValue value;
                if (call.Arguments.TryGetValue(parameter.Name.Name, out var text))
                    value = await this.EvaluateAsync(text, scope).ConfigureAwait(false);
                else if (parameter.DefaultValue != null)
                    value = await this.EvaluateAsync(parameter.DefaultValue, scope).ConfigureAwait(false);
                else
                    throw this.Fail(scope, ExecutionStatus.Error, $"Missing required argument \"{parameter.Name.Name}\" for module \"{template.Name}\".");

                if (value.ValueType != parameter.Name.Type)
                    throw this.Fail(scope, ExecutionStatus.Error, $"Cannot pass a {value.ValueType.ToString().ToLowerInvariant()} value as {parameter.Name}.");
                moduleScope.AddVariable(new RuntimeVariable(parameter.Name, value));
            }

            await this.ExecuteStatementsAsync(template.Body, moduleScope).ConfigureAwait(false);

            foreach (var output in call.OutArguments)
            {
                var result = moduleScope.TryGetVariable(template.Parameters[output.Key].Name).GetValue();
                try
                {
                    scope.SetVariableValue(output.Value, result);
                }
                catch (ExecutionFailureException ex)
                {
                    throw this.Fail(scope, ex);
                }
            }
        }

        private async Task AwaitPendingAsync(ExecuterScope scope, string token)
        {
            List<PendingBlock> waitFor;
            lock (this.pending)
            {
                waitFor = this.pending.Where(p => token == null || string.Equals(p.Token, token, StringComparison.OrdinalIgnoreCase)).ToList();
                foreach (var p in waitFor)
                    this.pending.Remove(p);
            }

            ScriptFailure failure = null;
            foreach (var block in waitFor)
            {
                try
                {
                    await block.Task.ConfigureAwait(false);
                }
                catch (ScriptFailure ex)
                {
                    failure = failure == null || ex.Status > failure.Status ? ex : failure;
                }
                scope.Frame.Raise(block.Frame.Status);
            }
            if (failure != null)
                throw failure;
        }

        /// <summary>After a failure, lets blocks still running finish so nothing runs past the end of the plan.</summary>
        private async Task DrainPendingAsync()
        {
            List<PendingBlock> rest;
            lock (this.pending)
            {
                rest = this.pending.ToList();
                this.pending.Clear();
            }
            foreach (var block in rest)
            {
                try
                {
                    await block.Task.ConfigureAwait(false);
                }
                catch (Exception)
                {
                }
                this.rootFrame.Raise(block.Frame.Status);
            }
        }

        private async Task<RuntimeValue> EvaluateAsync(string text, ExecuterScope scope)
        {
            try
            {
                return await ProcessedString.Parse(text).EvaluateValueAsync(scope).ConfigureAwait(false);
            }
            catch (FormatException ex)
            {
                throw this.Fail(scope, ExecutionStatus.Error, ex.Message);
            }
            catch (Exception ex) when (!(ex is OperationCanceledException && scope.CancellationToken.IsCancellationRequested))
            {
                throw this.Fail(scope, ex);
            }
        }

        private async Task<string> EvaluateScalarAsync(string text, ExecuterScope scope)
        {
            var value = await this.EvaluateAsync(text, scope).ConfigureAwait(false);
            return value.AsString() ?? throw this.Fail(scope, ExecutionStatus.Error, $"{text} is a {value.ValueType.ToString().ToLowerInvariant()}, not a scalar.");
        }

        /// <summary>A vector's items; a map gives its keys and a scalar is one item.</summary>
        private async Task<IEnumerable<RuntimeValue>> EvaluateItemsAsync(string text, ExecuterScope scope)
        {
            var value = await this.EvaluateAsync(text, scope).ConfigureAwait(false);
            return value.AsEnumerable() ?? value.AsDictionary()?.Keys.Select(k => new RuntimeValue(k)).ToList() ?? (IEnumerable<RuntimeValue>)new[] { value };
        }

        private static ExecuterScope Root(ExecuterScope scope)
        {
            while (scope.Parent != null)
                scope = scope.Parent;
            return scope;
        }

        private ScriptFailure Fail(ExecuterScope scope, ExecutionStatus status, string message)
        {
            this.Host.Log(scope, LogLevel.Error, message);
            scope.Frame.Raise(status);
            return new ScriptFailure(status, message);
        }
        private ScriptFailure Fail(ExecuterScope scope, Exception ex)
        {
            if (ex is ExecutionFailureException failure)
            {
                if (failure.LogMessage)
                    this.Host.Log(scope, LogLevel.Error, failure.Message);
                scope.Frame.Raise(ExecutionStatus.Error);
                return new ScriptFailure(ExecutionStatus.Error, failure.Message);
            }
            return this.Fail(scope, ExecutionStatus.Fault, "Unhandled exception: " + ex);
        }

        private sealed class PendingBlock
        {
            public PendingBlock(string token, Task task, StatusFrame frame)
            {
                this.Token = token;
                this.Task = task;
                this.Frame = frame;
            }

            public string Token { get; }
            public Task Task { get; }
            public StatusFrame Frame { get; }
        }
    }
}
