/*
 * Values 1 to 7 match the numbering of ServiceControllerStatus. NotFound (-2) and Unknown (-1) add
 * states that enum cannot express.
 */
using System.ServiceProcess;
using Privobex.BuildMaster.Data;
using Privobex.Data;

namespace Privobex.BuildMaster.Web.WebApplication
{
    internal enum ExtendedServiceStatus
    {
        NotFound = -2,
        Unknown = -1,
        Stopped = 1,
        StartPending = 2,
        StopPending = 3,
        Running = 4,
        ContinuePending = 5,
        PausePending = 6,
        Paused = 7,
    }
}
