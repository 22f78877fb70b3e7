/*
 * Turns the listener's settings into one operation-call statement. ScriptParams is first
 * normalized into text. Lines of name=value pairs become a map literal, and text already starting
 * with "@(" is kept as is. The result is then filed under parameter names that depend on whether
 * the operation is Invoke-Module.
 */
using System.ComponentModel;
using System.Diagnostics.CodeAnalysis;
using Privobex.Documentation;
using Privobex.ExecutionEngine;
using Privobex.ExecutionEngine.Executer;
using Privobex.ExecutionEngine.Variables;

namespace Privobex.BuildMaster.Pipelines.Events;

[DisplayName("Execute a Script")]
[Description("Executes the specified OtterScript, PowerShell, etc. script")]
public sealed class CallScriptEventListener : RunStatementEventListener
{
    public string? ScriptName { [return: NotNull] get; set; }
    public string? OperationName { [return: NotNull] get; set; }
    public string? ScriptParams { get; set; }

    public override Statement ToStatement()
    {
        var scriptParams = this.ScriptParams;
        // Each non-empty, trimmed line is one pair. "a=1\nb" gives a→"1" and b→"". "=x" splits to
        // the single entry "x", so x becomes a key with an empty value. Keys are compared
        // case-insensitively, so a repeated key keeps its last value.
        if(scriptParams != null && !scriptParams.StartsWith("@(")) {
            var dict = new Dictionary<string, string?>(StringComparer.OrdinalIgnoreCase);
            foreach(var pair in scriptParams.Split('\n', StringSplitOptions.RemoveEmptyEntries | StringSplitOptions.TrimEntries)) {
                var split = pair.Split('=', 2, StringSplitOptions.RemoveEmptyEntries);
                dict[split[0]] = split.Length > 1 ? split[1] : ""; // always assign as an empty string; otherwise won't be able to tell later
            }
            // The map is rendered back to text through ProcessedString, so both branches below
            // receive a string whichever form the input had.
            scriptParams = new ProcessedString(new MapTextValue(dict!)).ToString();
        }

        var parameters = new Dictionary<string, string?>();
        // This is an exact, case-sensitive match. Invoke-Module takes Module/Arguments, and every
        // other operation takes Name/InputVariables. Null or empty parameters are left out rather
        // than passed as empty.
        if(this.OperationName == "Invoke-Module") {
            parameters["Module"] = this.ScriptName;
            if(!string.IsNullOrEmpty(scriptParams))
                parameters["Arguments"] = scriptParams;
        }
        else {
            parameters["Name"] = this.ScriptName;
            if(!string.IsNullOrEmpty(scriptParams))
                parameters["InputVariables"] = scriptParams;
        }

        return new ActionStatement(
            QualifiedName.Parse(this.OperationName),
            parameters,
            null,
            null
        );
    }

    public override ExtendedRichDescription GetDescription() => new(
        new RichDescription(
            this.OperationName,
            " ",
            this.ScriptName
        )
    );
}
