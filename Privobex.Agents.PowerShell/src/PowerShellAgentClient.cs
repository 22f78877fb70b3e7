/*
 * Provides a remote-execution client over a PowerShell remoting connection. Connect opens a first
 * runspace and builds a session pool around it. Each command or script then runs in a session
 * taken from that pool and returned when the call ends. ExecuteScriptAsync and ExecuteCmdLetAsync
 * add the command and its named parameters, invoke it asynchronously, and turn any error-stream
 * records into exceptions before they return the output objects. Environment queries are built on
 * these methods.
 */
using System.Management.Automation;
using System.Management.Automation.Runspaces;

namespace Privobex.Agents.PowerShell;

public sealed class PowerShellAgentClient : IDisposable, IRemoteProcessExecuter
{
    private PowerShellAgentClient(AgentSessionPool pool, string tempPath, TimeSpan timeout)
    {
        this.Pool = pool;
        this.TempPath = tempPath;
        this.Timeout = timeout;
    }

    public string TempPath { get; }
    public TimeSpan Timeout { get; }

    internal AgentSessionPool Pool { get; }

    public IFileOperationsExecuter GetFileOps()
    {
        return new PowerShellFileOperationsExecuter(this);
    }
    public async Task<AgentEnvironmentInfo> GetEnvironmentInfoAsync()
    {
        var data = await this.ExecuteScriptAsync(Scripts.GetEnvironmentInfo).ConfigureAwait(false);
        // The environment script is expected to emit exactly two values. Any other count returns
        // null instead of throwing.
        if (data.Count != 2)
            return null;

        // A first value of "/" marks a non-Windows agent, and anything else counts as Windows. The
        // second value becomes the directory separator.
        var platform = data[0].ToString() == "/" ? PrivobexAgentPlatform.NonWindows : PrivobexAgentPlatform.Windows;
        var dirSeparatorChar = data[1].ToString();

        return new AgentEnvironmentInfo(this.TempPath, platform, dirSeparatorChar);
    }

    public static PowerShellAgentClient Connect(PowerShellConnectionInfo connectionInfo)
    {
        ArgumentNullException.ThrowIfNull(connectionInfo);

        var host = new PrivobexPSHost();
        var runspace = RunspaceFactory.CreateRunspace(connectionInfo.WSManConnectionInfo, host: host);
        try
        {
            runspace.Open();
        }
        catch
        {
            // If Open fails, the runspace is disposed while ignoring disposal errors, and the
            // original exception is rethrown.
            try
            {
                runspace?.Dispose();
            }
            catch { }

            throw;
        }

        return new PowerShellAgentClient(
            new AgentSessionPool(runspace, host, connectionInfo),
            connectionInfo.TempPath,
            connectionInfo.Timeout
        );
    }
    public static Task<PowerShellAgentClient> ConnectAsync(PowerShellConnectionInfo connectionInfo)
    {
        // All the work happens synchronously in Connect, so the returned task is already
        // completed.
        return Task.FromResult(Connect(connectionInfo));
    }

    public IRemoteProcess CreateProcess(RemoteProcessStartInfo startInfo)
    {
        ArgumentNullException.ThrowIfNull(startInfo);
        return new PowerShellRemoteProcess(this, startInfo);
    }

    internal AgentPowerShellSession GetPowerShell()
    {
        return this.Pool.OpenSession();
    }

    internal async Task<IList<PSObject>> ExecuteCmdLetAsync(string cmdLet, params KeyValuePair<string, object>[] args)
    {
        // Disposing the session when the method exits returns its runspace to the pool. This
        // happens even when invocation or the error check throws.
        using var session = this.GetPowerShell();

        var ps = session.PowerShell;

        ps.AddCommand(cmdLet);
        foreach (var arg in args)
        {
            ps.AddParameter(arg.Key, arg.Value);
        }
        var output = await ps.InvokeInternalAsync().ConfigureAwait(false);

        // Any record on the error stream fails the call, even when output was also produced.
        output.ThrowIfAnyErrors();
        return output.Output;
    }
    internal async Task<IList<PSObject>> ExecuteScriptAsync(string script, params KeyValuePair<string, object>[] args)
    {
        using var session = this.GetPowerShell();

        var ps = session.PowerShell;

        ps.AddScript(script);
        foreach (var arg in args)
        {
            ps.AddParameter(arg.Key, arg.Value);
        }

        var output = await ps.InvokeInternalAsync().ConfigureAwait(false);

        output.ThrowIfAnyErrors();
        return output.Output;
    }

    public void Dispose()
    {
        this.Pool.Dispose();
    }

    async Task<string> IRemoteProcessExecuter.GetEnvironmentVariableValueAsync(string name)
    {
        if (string.IsNullOrEmpty(name))
            throw new ArgumentNullException(nameof(name));

        // The name is passed as a bound parameter, not spliced into the script text. A missing
        // variable or a non-string result gives null.
        return (await this.ExecuteScriptAsync(
            "param($name) [System.Environment]::GetEnvironmentVariable($name)",
            new KeyValuePair<string, object>("name", name)
        ).ConfigureAwait(false)).FirstOrDefault()?.BaseObject as string;
    }
}
