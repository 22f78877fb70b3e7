/*
 * Builds the WSMan connection settings that the client uses to open remote runspaces, and carries
 * the temp path and timeout along with them. Every overload ends in the Uri-based Create. A host
 * name becomes an HTTP endpoint URI, omitted credentials become an empty credential, and an
 * omitted timeout becomes thirty minutes.
 */
using System.Management.Automation;
using System.Management.Automation.Runspaces;
using System.Security;

namespace Privobex.Agents.PowerShell;

public sealed class PowerShellConnectionInfo
{
    private PowerShellConnectionInfo(WSManConnectionInfo wsman, string tempPath, TimeSpan timeout)
    {
        this.WSManConnectionInfo = wsman;
        this.TempPath = tempPath;
        this.Timeout = timeout;
    }

    public string EndpointUrl => this.WSManConnectionInfo.ConnectionUri.ToString();

    internal WSManConnectionInfo WSManConnectionInfo { get; }

    internal string TempPath { get; }
    internal TimeSpan Timeout { get; }

    public static PowerShellConnectionInfo Create(string hostName, string tempPath) => Create(hostName, null, null, tempPath);
    public static PowerShellConnectionInfo Create(string hostName, string userName, SecureString password, string tempPath) => Create(hostName, userName, password, tempPath, TimeSpan.FromMinutes(30));
    public static PowerShellConnectionInfo Create(string hostName, string userName, SecureString password, string tempPath, TimeSpan timeout)
    {
        ArgumentException.ThrowIfNullOrEmpty(hostName);

        // A bare host name becomes an HTTP endpoint on port 5985 with the path /wsman. Any other
        // scheme or port requires one of the Uri overloads.
        return Create(new Uri("http://" + hostName + ":5985/wsman"), userName, password, tempPath, timeout);
    }
    public static PowerShellConnectionInfo Create(Uri uri, string tempPath) => Create(uri, null, null, tempPath);
    public static PowerShellConnectionInfo Create(Uri uri, string tempPath, TimeSpan timeout) => Create(uri, null, null, tempPath, timeout);
    public static PowerShellConnectionInfo Create(Uri uri, string userName, SecureString password, string tempPath) => Create(uri, userName, password, tempPath, TimeSpan.FromMinutes(30));
    public static PowerShellConnectionInfo Create(Uri uri, string userName, SecureString password, string tempPath, TimeSpan timeout)
    {
        ArgumentNullException.ThrowIfNull(uri);

        // Without a user name, the connection uses PSCredential.Empty and ignores the password.
        // With a user name, the password is passed through as given.
        var credential = string.IsNullOrEmpty(userName) ? PSCredential.Empty : new PSCredential(userName, password);

        // The shell URI selects the default Microsoft.PowerShell session configuration on the
        // remote side.
        return new PowerShellConnectionInfo(
            new WSManConnectionInfo(uri, "http://schemas.microsoft.com/powershell/Microsoft.PowerShell", credential),
            tempPath,
            timeout
        );
    }
}
