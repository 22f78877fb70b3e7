#nullable enable

namespace Privobex.BuildMaster.Licensing;

// The older, synchronous names the web module and the licensing pages call.
public static partial class LicensingInformation
{
    /// <summary>One attempt of <see cref="AutoActivateAsync"/>, waited for (off the request's context).</summary>
    public static void AutoActivateOnce() => Task.Run(AutoActivateAsync).GetAwaiter().GetResult();
    public static string? GetActivationCode() => Task.Run(GetActivationCodeAsync).GetAwaiter().GetResult();
}
