using System.Web;
using Privobex.Web.Handlers;
using Privobex.Web.PageFree;
using Xunit;

namespace Privobex.BuildMaster.Web.Tests
{
    public class RoutingTests
    {
        private static readonly PageFreeHandler Pages = new PageFreeHandler(System.Reflection.Assembly.Load("Privobex.BuildMaster.Web"));

        private static string Request(string url)
            => PageHost.Run(null, "GET", url, null, ctx => Pages.GetHttpHandler(new GetHandlerParams(ctx, null, null, null)) ?? new NotFound());

        [Fact]
        public void CanonicalUrl_ReachesTheWebApplicationsHandler()
        {
            Assert.StartsWith("User-agent: *", Request("/robots.txt"));
        }

        [Fact]
        public void PageUrl_ReachesThePageClassAndRendersIt()
        {
            var html = Request("/test/simple");
            Assert.Contains("Hello Dears", html);
            Assert.Contains("I am of the test.", html);
        }

        [Fact]
        public void UnknownUrl_FindsNoHandler()
        {
            Assert.Equal("none", Request("/no-such-page"));
        }

        private sealed class NotFound : IHttpHandler
        {
            public bool IsReusable => true;
            public void ProcessRequest(HttpContext context) => context.Response.Write("none");
        }
    }
}
