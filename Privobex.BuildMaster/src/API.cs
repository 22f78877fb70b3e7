/*
 * Lets the host register one callback, to which RunExecuter passes executer names and arguments;
 * RunExecuter does nothing until a callback is set, and it logs any exception instead of throwing
 * it.
 */
using Privobex.Diagnostics;

namespace Privobex.BuildMaster;


public static partial class API
{
    private static Action<string, object?>? runExecuterDelegate;
    public static void RunExecuter(string executerName, object? arguments = null)
    {
        try
        {
            runExecuterDelegate?.Invoke(executerName, arguments);
        }
        catch (Exception ex)
        {
            Logger.Log(MessageLevel.Error, $"Failed to trigger {executerName} executer.", "Web", ex.ToString(), ex);
        }
    }

    public static void SetRunExecuterDelegate(Action<string, object?>? runExecuterDelegate)
    {
        API.runExecuterDelegate = runExecuterDelegate;
    }
}
