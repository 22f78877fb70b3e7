/*
 * Runs a PowerShell pipeline either synchronously or asynchronously and captures its output and
 * error records together. It then clears the instance's streams so that leftover records are not
 * reported by a later invocation.
 */
using System.Management.Automation;

namespace Privobex.Agents.PowerShell;

internal static class PowerShellExtensions
{
    public static PowerShellOutput InvokeInternalSync(this System.Management.Automation.PowerShell ps)
    {
        ArgumentNullException.ThrowIfNull(ps);

        var output = new PowerShellOutput(ps.Invoke(), ps.Streams);
        ps.Streams.ClearStreams();

        return output;
    }

    public static async Task<PowerShellOutput> InvokeInternalAsync(this System.Management.Automation.PowerShell ps)
    {
        ArgumentNullException.ThrowIfNull(ps);

        var output = new PowerShellOutput(
            await Task.Factory.FromAsync(ps.BeginInvoke(), ps.EndInvoke).ConfigureAwait(false),
            ps.Streams
        );
        // The streams are cleared only after the PowerShellOutput constructor has copied the error
        // records.
        ps.Streams.ClearStreams();

        return output;
    }
}
