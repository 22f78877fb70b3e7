using System.IO;
using Xunit;

namespace Privobex.BuildMaster.Service.Tests;

/// <summary>bmservice's install commands, as the server installer runs them: here the Windows service step fails.</summary>
public sealed class CommandLineTests
{
    [Fact]
    public void InstallReachesTheServiceStep_AndPrintsItsFailure()
    {
        var error = new StringWriter();
        var old = Console.Error;
        Console.SetError(error);
        try
        {
            Assert.Equal(1, Program.Main(["Install", "/User=.\\bm", "/Password=secret"]));
        }
        finally
        {
            Console.SetError(old);
        }

        Assert.StartsWith("Install failed: ", error.ToString());
        Assert.DoesNotContain("secret", error.ToString());
    }
}
