using System;
using System.Security;
using Privobex.Security;

namespace Privobex.BuildMaster.Web.Security
{
    /// <summary>
    /// Thrown when the user may not perform the task a page or handler requires; the HTTP module
    /// answers it with a 403 page carrying the message.
    /// </summary>
    [Serializable]
    internal sealed class SecuredTaskDeniedException : SecurityException
    {
        public SecuredTaskDeniedException(BuildMasterSecuredTask task, string userName)
            : base($"{userName ?? "Anonymous"} does not have the privilege to perform the task {task}.")
        {
            this.Task = task;
            this.UserName = userName;
        }

        public BuildMasterSecuredTask Task { get; }
        public string UserName { get; }
        public string SecuredTaskName => this.Task.ToString();
    }
}
