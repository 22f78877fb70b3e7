using System.Globalization;
using System.Management.Automation;
using System.Management.Automation.Host;
using System.Security;
using Privobex.Diagnostics;

namespace Privobex.Agents.PowerShell;

/// <summary>
/// Host of the agent's runspaces: nothing is interactive, and everything the remote side writes to
/// the host (warnings carry the scripts' stdout/stderr messages) is raised as <see cref="MessageLogged"/>.
/// </summary>
internal sealed class PrivobexPSHost : PSHost
{
    private readonly HostUserInterface ui;

    public PrivobexPSHost()
    {
        this.ui = new HostUserInterface(this);
    }

    public event EventHandler<LogMessageEventArgs> MessageLogged;

    public override CultureInfo CurrentCulture => CultureInfo.InvariantCulture;
    public override CultureInfo CurrentUICulture => CultureInfo.InvariantCulture;
    public override Guid InstanceId { get; } = Guid.NewGuid();
    public override string Name => "Privobex agent host";
    public override PSHostUserInterface UI => this.ui;
    public override Version Version => typeof(PrivobexPSHost).Assembly.GetName().Version;

    /// <summary>Detaches every handler, so a pooled runspace's host no longer reports to its last user.</summary>
    public void RemoveEventHandlers() => this.MessageLogged = null;

    public override void EnterNestedPrompt() => throw new NotSupportedException();
    public override void ExitNestedPrompt() => throw new NotSupportedException();
    public override void NotifyBeginApplication()
    {
    }
    public override void NotifyEndApplication()
    {
    }
    public override void SetShouldExit(int exitCode)
    {
    }

    private void Log(MessageLevel level, string message) => this.MessageLogged?.Invoke(this, new LogMessageEventArgs(level, message?.TrimEnd('\r', '\n')));

    private sealed class HostUserInterface(PrivobexPSHost host) : PSHostUserInterface
    {
        public override PSHostRawUserInterface RawUI => null;

        public override Dictionary<string, PSObject> Prompt(string caption, string message, System.Collections.ObjectModel.Collection<FieldDescription> descriptions) => throw new NotSupportedException("The agent host is not interactive.");
        public override int PromptForChoice(string caption, string message, System.Collections.ObjectModel.Collection<ChoiceDescription> choices, int defaultChoice) => throw new NotSupportedException("The agent host is not interactive.");
        public override PSCredential PromptForCredential(string caption, string message, string userName, string targetName) => throw new NotSupportedException("The agent host is not interactive.");
        public override PSCredential PromptForCredential(string caption, string message, string userName, string targetName, PSCredentialTypes allowedCredentialTypes, PSCredentialUIOptions options) => throw new NotSupportedException("The agent host is not interactive.");
        public override string ReadLine() => throw new NotSupportedException("The agent host is not interactive.");
        public override SecureString ReadLineAsSecureString() => throw new NotSupportedException("The agent host is not interactive.");

        public override void Write(string value) => host.Log(MessageLevel.Information, value);
        public override void Write(ConsoleColor foregroundColor, ConsoleColor backgroundColor, string value) => host.Log(MessageLevel.Information, value);
        public override void WriteLine(string value) => host.Log(MessageLevel.Information, value);
        public override void WriteDebugLine(string message) => host.Log(MessageLevel.Debug, message);
        public override void WriteVerboseLine(string message) => host.Log(MessageLevel.Debug, message);
        public override void WriteWarningLine(string message) => host.Log(MessageLevel.Warning, message);
        public override void WriteErrorLine(string value) => host.Log(MessageLevel.Error, value);
        public override void WriteProgress(long sourceId, ProgressRecord record)
        {
        }
    }
}
