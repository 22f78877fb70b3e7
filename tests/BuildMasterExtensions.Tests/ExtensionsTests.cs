using System.ComponentModel;
using System.IO.Compression;
using System.Reflection;
using Privobex.BuildMaster.Data;
using Privobex.BuildMaster.Extensibility;
using Privobex.BuildMaster.Extensibility.Operations.Mocks;
using Privobex.BuildMaster.Extensibility.Operations.OtterScript;
using Privobex.BuildMaster.Extensibility.VariableFunctions;
using Privobex.ExecutionEngine;
using Privobex.ExecutionEngine.Executer;
using Privobex.ExecutionEngine.Parser;
using Privobex.ExecutionEngine.Variables;
using Privobex.Extensibility;
using Privobex.Extensibility.Agents;
using Privobex.Extensibility.Operations;
using Privobex.Extensibility.SecureResources;
using Privobex.Extensibility.VariableFunctions;
using Xunit;

namespace BuildMasterExtensions.Tests;

/// <summary>
/// Starts the extensions as the program does (SetEnvironmentConfiguration, then WaitForInitialization):
/// the built-in extensions assembly (014) and the extensions folder, which holds the example extension
/// (017) packaged as a .upack.
/// </summary>
public sealed class ExtensionsFixture
{
    public const string ExampleName = "Privobex.BuildMasterExtensions.Tutorials";

    public ExtensionsFixture()
    {
        var root = Path.Combine(Path.GetTempPath(), "bm-extensions-" + Guid.NewGuid().ToString("N"));
        var extensionsPath = Path.Combine(root, "Extensions");
        Directory.CreateDirectory(extensionsPath);
        using (var package = ZipFile.Open(Path.Combine(extensionsPath, ExampleName + ".upack"), ZipArchiveMode.Create))
        {
            package.CreateEntryFromFile(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "example", ExampleName + ".dll"), "package/" + ExampleName + ".dll");
            using var manifest = new StreamWriter(package.CreateEntry("upack.json").Open());
            manifest.Write("{\"name\":\"" + ExampleName + "\",\"version\":\"1.0.0\"}");
        }

        ExtensionsManager.SetEnvironmentConfiguration(extensionsPath, Path.Combine(root, "ExtTemp"), AppDomain.CurrentDomain.BaseDirectory);
        ExtensionsManager.WaitForInitialization();
    }
}

public sealed class ExtensionsTests : IClassFixture<ExtensionsFixture>
{
    [Fact]
    public void BuiltInAndExampleExtensionsAreListedAfterLoad()
    {
        var extensions = ExtensionsManager.GetExtensions().ToList();

        var builtIn = Assert.Single(extensions, e => e.Name == "BuildMasterExtensions");
        Assert.Contains(builtIn.AllComponents, c => c.ComponentType == typeof(OSExecOperation) && c.ComponentBaseType == typeof(Operation));
        var example = Assert.Single(extensions, e => e.Name == ExtensionsFixture.ExampleName);
        Assert.True(example.LoadResult.Loaded);
        Assert.Equal(ExtensionsFixture.ExampleName, example.Assembly.GetName().Name);
    }

    [Fact]
    public void OperationsAndFunctionsAreFoundByScriptName()
    {
        Assert.Equal(typeof(OSExecOperation), ExtensionsManager.TryGetOperation(null, "osexec"));
        Assert.Equal(typeof(OSExecOperation), ExtensionsManager.TryGetOperation("BuildMasterExtensions", "OSExec"));
        // A mock operation answers only to its namespace.
        Assert.Equal(typeof(MockStartServiceOperation), ExtensionsManager.TryGetOperation("Mocks", "Start-Service"));
        Assert.Null(ExtensionsManager.TryGetOperation(null, "Start-Service"));
        Assert.Equal(typeof(PipelineNameVariableFunction), ExtensionsManager.TryGetVariableFunction("WorkflowName"));
    }

    [Fact]
    public async Task PlanRunsAnOperationFoundByItsScriptName()
    {
        var host = new PlanHost();

        var status = await host.RunAsync("Mocks::Start-Service MyService;");

        Assert.Equal(ExecutionStatus.Normal, status);
        Assert.Contains(host.Messages, m => m.Contains("mocks starting a Windows service named MyService"));
    }

    [Fact]
    public async Task UnknownOperationIsReported()
    {
        var host = new PlanHost();

        var status = await host.RunAsync("No-Such-Operation;\nMocks::Start-Service never;");

        Assert.Equal(ExecutionStatus.Error, status);
        Assert.Equal("Error: Unknown operation \"No-Such-Operation\".", Assert.Single(host.Messages));
    }

    [Fact]
    public async Task VariableFunctionIsEvaluatedInAPlan()
    {
        var name = "env-" + Guid.NewGuid().ToString("N").Substring(0, 10);
        var id = DB.Environments_CreateOrUpdateEnvironment(Environment_Name: name);
        var host = new PlanHost { EnvironmentId = id };

        var status = await host.RunAsync("Log-Information \"in $EnvironmentName()\";");

        Assert.Equal(["Information: in " + name], host.Messages);
        Assert.Equal(ExecutionStatus.Normal, status);
    }

    /// <summary>
    /// The plan engine's host as the product joins it to the extensions: operations and variable
    /// functions are looked up by script name through <see cref="ExtensionsManager"/>.
    /// </summary>
    private sealed class PlanHost : ExecutionHost
    {
        public List<string> Messages { get; } = [];
        public int? EnvironmentId { get; set; }

        public async Task<ExecutionStatus> RunAsync(string plan)
        {
            var compiled = Compiler.CompileText(plan);
            Assert.Empty(compiled.Errors);
            return await new ScriptExecuter(compiled.Script, this).ExecuteAsync();
        }

        public override IExecutableOperation TryGetOperation(QualifiedName operationName)
        {
            var type = ExtensionsManager.TryGetOperation(operationName.Namespace, operationName.Name);
            return type == null ? null : new OperationRunner(this, type);
        }

        public override void Log(IExecuterContext context, LogLevel level, string message)
        {
            lock (this.Messages)
                this.Messages.Add(level + ": " + message);
        }

        public override async ValueTask<RuntimeValue?> TryEvaluateFunctionAsync(RuntimeVariableName functionName, IList<RuntimeValue> arguments, IExecuterContext context)
        {
            var type = ExtensionsManager.TryGetVariableFunction(functionName.Name);
            if (type == null)
                return null;
            var function = (VariableFunction)Activator.CreateInstance(type);
            function.Initialize(arguments);
            return await function.EvaluateAsync(new OperationContext(this, context));
        }

        private sealed class OperationRunner(PlanHost host, Type type) : IExecutableOperation
        {
            public async Task<ExecutionStatus> ExecuteAsync(ActionStatement statement, IExecuterContext context)
            {
                var operation = (ExecuteOperation)Activator.CreateInstance(type);
                var defaultProperty = type.GetCustomAttribute<DefaultPropertyAttribute>()?.Name;
                foreach (var property in type.GetProperties().Where(p => p.CanWrite))
                {
                    var alias = property.GetCustomAttributes<ScriptAliasAttribute>().Select(a => a.Alias).FirstOrDefault(a => statement.Arguments.ContainsKey(a));
                    var text = alias != null ? statement.Arguments[alias] : property.Name == defaultProperty && statement.PositionalArguments.Length > 0 ? statement.PositionalArguments[0] : null;
                    if (text != null)
                        property.SetValue(operation, (await ProcessedString.Parse(text).EvaluateValueAsync(context)).AsString());
                }

                var level = ExecutionStatus.Normal;
                operation.MessageLogged += (s, e) =>
                {
                    host.Log(context, e.Level >= Privobex.Diagnostics.MessageLevel.Error ? LogLevel.Error : LogLevel.Information, e.Message);
                    if (e.Level >= Privobex.Diagnostics.MessageLevel.Error)
                        level = ExecutionStatus.Error;
                };
                await operation.ExecuteAsync(new OperationContext(host, context));
                return level;
            }
        }

        private sealed class OperationContext(PlanHost host, IExecuterContext context) : IOperationExecutionContext
        {
            public int? ProjectId => null;
            public int? EnvironmentId => host.EnvironmentId;
            public int? ServerId => null;
            public int? ServerRoleId => null;
            public int? ExecutionId => null;
            public CancellationToken CancellationToken => context.CancellationToken;
            public Agent Agent => null;
            public string ServerName => null;
            public string WorkingDirectory => Path.GetTempPath();
            public bool Simulation => false;
            public ExecutionStatus ExecutionStatus => ExecutionStatus.Normal;
            public string ResolvePath(string path) => Path.Combine(this.WorkingDirectory, path);
            public ValueTask<RuntimeValue> ExpandVariablesAsync(string text) => ProcessedString.Parse(text).EvaluateValueAsync(context);
            public RuntimeValue? TryGetVariableValue(RuntimeVariableName variableName) => context.TryGetVariableValue(variableName);
            public RuntimeValue? TryGetFunctionValue(string functionName, params RuntimeValue[] args) => host.TryEvaluateFunctionAsync(new RuntimeVariableName(functionName, RuntimeValueType.Scalar), args, context).AsTask().GetAwaiter().GetResult();
            public void SetVariableValue(RuntimeVariableName variableName, RuntimeValue value) => context.SetVariableValue(variableName, value);
            public IEnumerable<IRuntimeVariable> GetRuntimeVariables() => [];
            public bool TryGetSecureResource(SecureResourceType type, string name, out SecureResource resource)
            {
                resource = null;
                return false;
            }
            public INestedOtterScript CreateNestedOtterScript(string scriptText) => throw new NotSupportedException();
            public ValueTask<T> TryGetServiceAsync<T>() where T : class => new((T)null);
        }
    }
}
