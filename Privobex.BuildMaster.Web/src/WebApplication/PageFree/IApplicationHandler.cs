/*
 * An HTTP handler that also carries a settable application id, which is assigned before the
 * handler is used.
 */
using System;
using System.Web;
using Privobex.BuildMaster.Web.Security;
using Privobex.Web.Handlers;
using Privobex.Diagnostics;

namespace Privobex.BuildMaster.Web.WebApplication.PageFree
{
    internal interface IApplicationHandler : IHttpHandler
    {
        Privobex.BuildMaster.ApplicationId ApplicationId { get; set; }
    }
}
