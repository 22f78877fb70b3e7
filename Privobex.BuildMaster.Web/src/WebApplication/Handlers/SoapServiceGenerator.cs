/*
 * Serves SOAP requests at /api/soap and its alternate URLs by building, per request, the ASP.NET
 * web-service handler for a service type and running it. The handler is obtained by reflection on
 * WebServiceHandlerFactory's non-public instance CoreGetHandler method, and any exception thrown
 * while that handler processes the request is swallowed.
 */
using Privobex.Web.PageFree;
using System;
using System.Reflection;
using System.Web;
using System.Web.Services.Protocols;

namespace Privobex.BuildMaster.Web.WebApplication.Handlers
{
    public static partial class SoapServiceGenerator
    {
    }

    [CanonicalUrl("/api/soap")]
    [AlternateUrl("/api/soap/", RedirectType = RedirectType.Temporary)]
    [AlternateUrl("/Api.asmx")]
    internal sealed class WebServiceHandler : IHttpHandler
    {
        private Type serviceType;

        public WebServiceHandler(Type serviceType)
        {
            this.serviceType = serviceType;
        }

        public WebServiceHandler()
            : this(SoapServiceGenerator.GetWebServiceType())
        {
        }

        /// <summary>
        /// Reuse works because the only state is the service type fixed at construction.
        /// </summary>
        bool IHttpHandler.IsReusable => true;
        void IHttpHandler.ProcessRequest(HttpContext context)
        {
            // Obtained outside the try, so failures while building the handler still propagate.
            var handler = CoreGetHandler(this.serviceType, context, context.Request, context.Response);
            try
            {
                handler.ProcessRequest(context);
            }
            catch
            {
                // ignore exceptions
            }
        }

        private static IHttpHandler CoreGetHandler(Type type, HttpContext context, HttpRequest request, HttpResponse response)
        {
            var factory = new WebServiceHandlerFactory();
            var method = typeof(WebServiceHandlerFactory).GetMethod("CoreGetHandler", BindingFlags.Instance | BindingFlags.NonPublic);
            return (IHttpHandler)method.Invoke(factory, new object[] { type, context, request, response });
        }
    }
}
