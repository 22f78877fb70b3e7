/*
 * Redirects any URL under /resources/mapped/ permanently to the same path with that prefix
 * removed, and declines every other URL by returning null.
 */
using System;
using System.Web;
using Privobex.Web.Handlers;

namespace Privobex.BuildMaster.Web.WebApplication.SimpleHandlers
{
    internal sealed class MappedResourceHandler : Handler
    {
        public override IHttpHandler GetHttpHandler(GetHandlerParams args)
        {
            if (args.Url.StartsWith("/resources/mapped/", StringComparison.OrdinalIgnoreCase))
            {
                // Length - 1 keeps the prefix's trailing slash, so /resources/mapped/js/app.js
                // becomes /js/app.js.
                var redirect = new RedirectHandler(args.Url.Substring("/resources/mapped/".Length - 1), permanent: true, preservePath: true);
                return redirect.GetHttpHandler(args);
            }

            return null;
        }
    }
}
