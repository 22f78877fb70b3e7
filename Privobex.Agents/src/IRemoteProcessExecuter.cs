namespace Privobex.Agents;

/// <summary>
/// Process services of an agent; argument escaping and output capture are extensions in
/// <see cref="RemoteProcessExecuter"/>.
/// </summary>
public interface IRemoteProcessExecuter
{
    IRemoteProcess CreateProcess(RemoteProcessStartInfo startInfo);
    Task<string> GetEnvironmentVariableValueAsync(string name);
}
