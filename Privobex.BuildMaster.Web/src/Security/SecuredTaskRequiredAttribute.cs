using System;
using Privobex.Security;

namespace Privobex.BuildMaster.Web.Security
{
    /// <summary>
    /// The task a user must be able to perform to use the page, handler or method it marks. Pages
    /// name it either way: by its web-side name (<see cref="SecuredTask"/>) or by its
    /// <see cref="BuildMasterSecuredTask"/> name; both are the same Task_Id.
    /// </summary>
    [AttributeUsage(AttributeTargets.Class | AttributeTargets.Method, AllowMultiple = true, Inherited = true)]
    internal sealed class SecuredTaskRequiredAttribute : Attribute
    {
        public SecuredTaskRequiredAttribute(SecuredTask task) => this.Task = task;
        public SecuredTaskRequiredAttribute(BuildMasterSecuredTask task) => this.Task = (SecuredTask)task;

        public SecuredTask Task { get; }
    }
}
