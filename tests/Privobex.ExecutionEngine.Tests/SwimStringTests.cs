using System.Collections.Generic;
using System.Threading.Tasks;
using Privobex.ExecutionEngine;
using Privobex.ExecutionEngine.Executer;
using Privobex.ExecutionEngine.Parser;
using Xunit;

public class SwimStringTests
{
    [Fact]
    public async Task ASwimStringIsTheTextBetweenItsMarkersWithItsVariablesExpandedAndSavesAsItRuns()
    {
        const string Plan = "set $Who = world;\nLog-Information >> \n    Hello, \"$Who\";\n    `$Who stays, `>> too\n    >>;\n";
        const string Expected = "    Hello, \"world\";\n    $Who stays, >> too";

        Assert.Equal(new[] { Expected }, await RunAsync(Plan));
        // The plan editor saves a plan by writing its statements back.
        Assert.Equal(new[] { Expected }, await RunAsync(Compiler.CompileText(Plan).Script.ToString()));
    }

    private static async Task<List<string>> RunAsync(string plan)
    {
        var output = Compiler.CompileText(plan);
        Assert.Empty(output.Errors);
        var host = new LogHost();
        Assert.Equal(ExecutionStatus.Normal, await new ScriptExecuter(output.Script, host).ExecuteAsync());
        return host.Messages;
    }

    private sealed class LogHost : ExecutionHost
    {
        public List<string> Messages { get; } = new List<string>();

        public override IExecutableOperation TryGetOperation(QualifiedName operationName) => null;
        public override void Log(IExecuterContext context, LogLevel level, string message) => this.Messages.Add(message);
    }
}
