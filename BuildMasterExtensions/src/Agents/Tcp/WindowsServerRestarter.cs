/*
 * Asks Windows, through the InitiateShutdown function in advapi32, to restart the local machine
 * while forcing applications closed, and turns the result code into a message. A null return means
 * the restart started or one is already in progress; any other failure gives text, with unknown
 * codes shown in hex.
 */
using System;
using System.Runtime.InteropServices;

namespace Privobex.BuildMaster.Extensibility.Agents.Tcp;

public static class WindowsServerRestarter
{
    public static string? InitiateShutdown(string message, int gracePeriod)
    {
        var result = NativeMethods.InitiateShutdown(
            lpMachineName: Environment.MachineName,
            lpMessage: message,
            dwGracePeriod: (uint)gracePeriod,
            dwShutdownFlags: SHUTDOWN_FORCE_SELF | SHUTDOWN_FORCE_OTHERS | SHUTDOWN_RESTART,
            dwReason: SHTDN_REASON_MAJOR_OPERATINGSYSTEM | SHTDN_REASON_MINOR_RECONFIG
        );

        if (result == 0)
            return null;

        return AH.Switch<uint, string>(result)
            .Case(ERROR_ACCESS_DENIED, "The current user does not have permission to initiate a restart.")
            .Case(ERROR_INVALID_FUNCTION, "The server does not support a shutdown interface.")
            .Case(ERROR_SHUTDOWN_IN_PROGRESS, null)
            .Case(ERROR_SHUTDOWN_IS_SCHEDULED, "A shutdown is already scheduled on the server.")
            .Case(ERROR_SHUTDOWN_USERS_LOGGED_ON, "Users are logged on and forcing is disabled.")
            .Default("Could not initiate shutdown. Error code: " + result.ToString("X8"))
            .End();
    }

    private static class NativeMethods
    {
        [DllImport("advapi32.dll", CharSet = CharSet.Unicode, EntryPoint = "InitiateShutdown")]
        public static extern uint InitiateShutdown(
            [MarshalAs(UnmanagedType.LPWStr)] string lpMachineName,
            [MarshalAs(UnmanagedType.LPWStr)] string lpMessage,
            uint dwGracePeriod,
            uint dwShutdownFlags,
            uint dwReason);
    }

    /// <summary>
    /// Win32 flags passed to the native call and error codes it can return.
    /// </summary>
    private const uint SHUTDOWN_FORCE_OTHERS = 0x00000001;
    private const uint SHUTDOWN_FORCE_SELF = 0x00000002;
    private const uint SHUTDOWN_RESTART = 0x00000004;
    private const uint SHTDN_REASON_MAJOR_OPERATINGSYSTEM = 0x00020000;
    private const uint SHTDN_REASON_MINOR_RECONFIG = 0x00000004;
    private const uint ERROR_ACCESS_DENIED = 5;
    private const uint ERROR_INVALID_FUNCTION = 1;
    private const uint ERROR_SHUTDOWN_IN_PROGRESS = 1115;
    private const uint ERROR_SHUTDOWN_IS_SCHEDULED = 1190;
    private const uint ERROR_SHUTDOWN_USERS_LOGGED_ON = 1191;
}
