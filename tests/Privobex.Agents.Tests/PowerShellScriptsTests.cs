using System.Reflection;
using Xunit;

namespace Privobex.Agents.Tests;

/// <summary>The PowerShell agent's scripts (no PowerShell runs here): each one the agent asks Scripts for is embedded.</summary>
public sealed class PowerShellScriptsTests
{
    [Fact]
    public void EveryScriptTheAgentNamesIsFound()
    {
        var scripts = typeof(Privobex.Agents.PowerShell.PowerShellAgentClient).Assembly.GetType("Privobex.Agents.PowerShell.Scripts", true)
            .GetProperties(BindingFlags.Public | BindingFlags.Static);

        Assert.NotEmpty(scripts);
        Assert.All(scripts, p => Assert.False(string.IsNullOrWhiteSpace((string)p.GetValue(null)), p.Name));
    }
}
