using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using Privobex.ExecutionEngine;
using Privobex.ExecutionEngine.Executer;
using Privobex.ExecutionEngine.Parser;
using Privobex.ExecutionEngine.Parser.Processor;
using Xunit;

public class PlanTests
{
    private const string EveryForm = @"##AH:UseTextMode
# a comment
module Deploy<$Target, $Mode = fast, out $Result>
{
    set $Result = ""$Target/$Mode"";
}
set global $Who = world;
## Build step
## second line
{
    Log-Information ""Hello, $Who"";
    Greet $Who (Suffix: ""!"", Shout: true, Result => $Greeting);
    set local @List = @(a, $Upper(b));
}
for server web01
{
    foreach $item in @List
    {
        call Deploy(Target: $item, Result => $Out);
    }
}
foreach server in @(s1, s2)
{
    await;
}
with retry = 3, async = g1
{
    Sleep 1;
}
if $Who == world && !($Who != world || false)
{
    warn;
}
else
{
    error;
}
try
{
    fail;
}
catch
{
    throw;
}
";

    [Fact]
    public void ParseThenWriteKeepsEveryStatementForm()
    {
        var first = Compiler.CompileText(EveryForm);
        Assert.Empty(first.Errors);
        Assert.Equal(new[] { "UseTextMode" }, first.AdditionalHeaders);
        Assert.Equal(
            new[] { "DeclareGlobalStatement", "AnonymousBlockStatement", "SetContextStatement", "ContextIterationStatement", "ExecutionDirectiveStatement", "PredicateStatement", "TryStatement" },
            first.Script.Statements.Select(s => s.GetType().Name));
        Assert.Equal("Build step\nsecond line", first.Script.Statements[1].Description);
        var greet = (ActionStatement)((AnonymousBlockStatement)first.Script.Statements[1]).Body.Statements[1];
        Assert.Equal("!", greet.Arguments["suffix"]);
        Assert.Equal("$Greeting", greet.OutArguments["Result"].ToString());

        var written = Write(first.Script);
        var second = Compiler.CompileText(written);
        Assert.Empty(second.Errors);
        Assert.Equal(written, Write(second.Script));
        Assert.Equal(first.Script.Templates["deploy"].Parameters.Values.Select(p => p.ToString()), second.Script.Templates["Deploy"].Parameters.Values.Select(p => p.ToString()));
    }

    [Fact]
    public async Task RunsAPlanWithTheProductsOperationAndFunction()
    {
        var output = Compiler.CompileText(@"
set $Who = world;
Greet $Upper($Who) (Suffix: !, Result => $Greeting);
Log-Information $Greeting;
foreach $x in @(a, b) { Log-Information ""item $x""; }
try { Greet; } catch { warn; }
if $Greeting != ""Hello, WORLD!"" { fail; }
");
        var host = new TestHost();
        var executer = new ScriptExecuter(output.Script, host);

        var status = await executer.ExecuteAsync();

        Assert.Equal(ExecutionStatus.Warning, status);
        Assert.Equal(new[] { "Information: Hello, WORLD!", "Information: item a", "Information: item b", "Error: Greet needs a name." }, host.Messages);
    }

    [Fact]
    public async Task ModulesRetriesAndAnUnknownOperationStopTheRun()
    {
        var output = Compiler.CompileText(@"
module Add<$a, out $r> { set $r = ""$a+1""; }
call Add(a: 1, r => $Out);
with retry = 2 { Greet; }
Log-Information $Out;
Missing-Op;
Log-Information never;
");
        var host = new TestHost { FailuresLeft = 2 };

        var status = await new ScriptExecuter(output.Script, host).ExecuteAsync();

        Assert.Equal(ExecutionStatus.Error, status);
        Assert.Equal(
            new[] { "Error: Greet needs a name.", "Warning: The block failed; retrying (1 of 2)...", "Error: Greet needs a name.", "Warning: The block failed; retrying (2 of 2)...", "Information: 1+1", "Error: Unknown operation \"Missing-Op\"." },
            host.Messages);
    }

    [Fact]
    public async Task LogStatementOfSeveralWordsLogsTheRestOfTheStatement()
    {
        var output = Compiler.CompileText("set $Who = world;\nLog-Information Hello, $Who, from  here;");
        var host = new TestHost();

        await new ScriptExecuter(output.Script, host).ExecuteAsync();

        Assert.Equal(new[] { "Information: Hello, world, from  here" }, host.Messages);
    }

    [Fact]
    public void ASyntaxErrorReportsItsLine()
    {
        var output = Compiler.CompileText("set $a = 1;\nif $a == 1\n{\n    Log-Information hi\n}\n");

        Assert.Null(output.Script);
        var error = Assert.Single(output.Errors);
        Assert.Equal(ScriptErrorLevel.Error, error.Level);
        Assert.Equal(5, error.LineNumber);
    }

    private static string Write(ScopedStatementBlock block)
    {
        using (var text = new StringWriter())
        {
            block.Write(new ScriptWriter(text));
            return text.ToString();
        }
    }

    private sealed class TestHost : ExecutionHost
    {
        public List<string> Messages { get; } = new List<string>();
        public int FailuresLeft { get; set; } = int.MaxValue;

        public override IExecutableOperation TryGetOperation(QualifiedName operationName) => operationName.Name == "Greet" ? new GreetOperation(this) : null;
        public override void Log(IExecuterContext context, LogLevel level, string message) => this.Messages.Add(level + ": " + message);
        public override ValueTask<RuntimeValue?> TryEvaluateFunctionAsync(RuntimeVariableName functionName, IList<RuntimeValue> arguments, IExecuterContext context)
            => new ValueTask<RuntimeValue?>(functionName.Name == "Upper" ? new RuntimeValue(arguments[0].AsString().ToUpperInvariant()) : (RuntimeValue?)null);
    }

    private sealed class GreetOperation : IExecutableOperation
    {
        private readonly TestHost host;
        public GreetOperation(TestHost host) => this.host = host;

        public async Task<ExecutionStatus> ExecuteAsync(ActionStatement statement, IExecuterContext context)
        {
            if (statement.PositionalArguments.Length == 0 && this.host.FailuresLeft-- > 0)
                throw new ExecutionFailureException("Greet needs a name.");
            if (statement.PositionalArguments.Length == 0)
                return ExecutionStatus.Normal;
            var name = await Privobex.ExecutionEngine.Variables.ProcessedString.Parse(statement.PositionalArguments[0]).EvaluateValueAsync(context);
            var suffix = await Privobex.ExecutionEngine.Variables.ProcessedString.Parse(statement.Arguments["Suffix"]).EvaluateValueAsync(context);
            context.SetVariableValue(statement.OutArguments["Result"], "Hello, " + name.AsString() + suffix.AsString());
            return ExecutionStatus.Normal;
        }
    }
}
