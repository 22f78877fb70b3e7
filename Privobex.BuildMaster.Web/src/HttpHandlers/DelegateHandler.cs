/*
 * Turns a request-processing delegate into a URL by way of the library's dynamic handler registry.
 * Create rebuilds the delegate from its method alone with Delegate.CreateDelegate(Type,
 * MethodInfo), which binds no target. The delegate should therefore wrap a static method with the
 * ProcessRequestDelegate signature, or the conversion throws ArgumentException. The IHttpHandler
 * members throw NotSupportedException, so the type is useful only through Create.
 */
using System;
using System.Web;

namespace Privobex.BuildMaster.Web.HttpHandlers
{
    public sealed class DelegateHandler : IHttpHandler
    {
        public delegate void ProcessRequestHandler(HttpContext context);

        public static string Create(ProcessRequestHandler del)
        {
            return Privobex.Web.Handlers.DynamicHttpHandling.GetProcessRequestDelegateUrl(
                (Privobex.Web.Handlers.ProcessRequestDelegate)Delegate.CreateDelegate(
                    typeof(Privobex.Web.Handlers.ProcessRequestDelegate),
                    del.Method
                )
            );
        }

        bool IHttpHandler.IsReusable
        {
            get { throw new NotSupportedException(); }
        }
        void IHttpHandler.ProcessRequest(HttpContext context)
        {
            throw new NotSupportedException();
        }
    }
}
