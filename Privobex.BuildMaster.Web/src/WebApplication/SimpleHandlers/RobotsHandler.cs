/*
 * Serves a fixed robots.txt that tells all crawlers to avoid two path prefixes, and marks the
 * response as publicly cacheable.
 */
using System.Web;
using Privobex.Web.PageFree;

namespace Privobex.BuildMaster.Web.WebApplication.SimpleHandlers
{
    [CanonicalUrl("/robots.txt")]
    internal sealed class RobotsHandler : IHttpHandler
    {
        /// <summary>
        /// The handler can be reused because it keeps no per-request state.
        /// </summary>
        public bool IsReusable => true;

        public void ProcessRequest(HttpContext context)
        {
            context.Response.ContentType = "text/plain";
            context.Response.Cache.SetCacheability(HttpCacheability.Public);

            context.Response.Output.WriteLine("User-agent: *");
            context.Response.Output.WriteLine("Disallow: /0x44/");
            context.Response.Output.WriteLine("Disallow: /api/");
        }
    }
}
