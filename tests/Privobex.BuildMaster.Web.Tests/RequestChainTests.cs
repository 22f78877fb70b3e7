using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.IO;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading.Tasks;
using System.Web;
using System.Web.Security;
using Privobex.Web;
using Privobex.Serialization;
using Privobex.Web.Controls;
using Privobex.Web.Controls.ButtonLinks;
using Privobex.Web.Controls.SimpleHtml;
using Privobex.Web.Handlers;
using Privobex.Web.Handlers.Api;
using Privobex.Web.HttpArgs;
using Privobex.Web.PageFree;
using Xunit;

namespace Privobex.BuildMaster.Web.Tests
{
    /// <summary>
    /// Requests through the web library's chain as the module maps them: <see cref="DynamicHttpHandling"/> asks the
    /// page-free router registered with it, which picks the class by its URL attribute; the handler then runs.
    /// </summary>
    public class RequestChainTests
    {
        private static readonly ConcurrentQueue<LogRequestInput> Logged = new ConcurrentQueue<LogRequestInput>();

        static RequestChainTests()
        {
            DynamicHttpHandling.AddHandler(new PageFreeHandler(typeof(RequestChainTests).Assembly));

            // API keys as the application stores them: a row whose configuration is the persisted key.
            var rows = new[]
            {
                new KeyRow { ApiKey_Text = "native-key", ApiKey_Configuration = Persistence.SerializeToPersistedObjectXml(new ApiKey { AllowNativeApi = true }) },
                new KeyRow { ApiKey_Text = "other-key", ApiKey_Configuration = Persistence.SerializeToPersistedObjectXml(new ApiKey { AllowNativeApi = false }) }
            };
            ApiKeySecuredHandler.Initialize(
                databaseTypeToScanForStoredProcedures: null,
                databaseTypeToScanForExecutionPermissions: null,
                getStoredProcsFunc: () => new object[0],
                getApiKeysFunc: () => rows,
                getApiKeyFunc: name => rows.FirstOrDefault(r => r.ApiKey_Text == name),
                logRequestFunc: input => { Logged.Enqueue(input); return Task.CompletedTask; });
        }

        /// <summary>Registers this assembly's pages and handlers and the API keys (in the domain that calls it first).</summary>
        internal static void EnsureRegistered()
        {
        }

        private static IHttpHandler Route(HttpContext ctx) => DynamicHttpHandling.GetHttpHandler(new GetHandlerParams(ctx, ctx.Request.HttpMethod, null, null));

        private static string Send(string verb, string url, NameValueCollection form, out int status, NameValueCollection headers = null)
            => PageHost.Run(null, verb, url, form, headers, ctx => DynamicHttpHandling.GetHttpHandler(new GetHandlerParams(ctx, ctx.Request.HttpMethod, null, null)), out status);

        [Fact]
        public void ApiHandler_LogsEachRequest_WithTheKeyGivenAndTheOutcome()
        {
            var body = Send("GET", "/api/echo/greet?key=native-key", null, out var status);
            Assert.Equal(200, status);
            Assert.Contains(Logged, l => l.RequestUrl == "/api/echo/greet?key=native-key" && l.ApiKey == "native-key" && l.ResponseStatusCode == 200
                && Encoding.UTF8.GetString(l.ResponseBody) == body);

            body = Send("POST", "/api/echo/greet", new NameValueCollection { { "API_Key", "no-such-key" } }, out status);
            Assert.Equal(403, status);
            Assert.Equal("The specified API key was not found.", body);
            Assert.Contains(Logged, l => l.ApiKey == "no-such-key" && l.RequestMethod == "POST" && l.ResponseStatusCode == 403
                && Encoding.UTF8.GetString(l.ResponseBody) == body && Encoding.UTF8.GetString(l.RequestBody) == "API_Key=no-such-key");
        }

        [Fact]
        public void AlternateUrl_RedirectsToThePage_WithTheQueryOnlyWhenAsked()
        {
            PageHost.Run(null, "GET", "/tests/old-release?releaseId=7", null, null, Route, out var status, out var headers);
            Assert.Equal(301, status);
            Assert.Equal("/tests/release?releaseId=7", headers["Location"]);

            PageHost.Run(null, "GET", "/tests/older-release?releaseId=7", null, null, Route, out status, out headers);
            Assert.Equal(302, status);
            Assert.Equal("/tests/release", headers["Location"]);
            Assert.True(DynamicHttpHandling.GetHttpHandler(new GetHandlerParams(null, "GET", "/tests/older-release", null)) is IDelegatingHttpHandler d && d.Method.DeclaringType == typeof(RedirectHandler));
        }

        [Fact]
        public void Page_WithARequiredArgumentMissingOrInvalid_IsABadRequest()
        {
            Assert.Equal(400, Assert.Throws<HttpException>(() => Send("GET", "/tests/release?name=x", null, out _)).GetHttpCode());
            Assert.Equal(400, Assert.Throws<HttpException>(() => Send("GET", "/tests/release?releaseId=seven", null, out _)).GetHttpCode());
        }

        [Fact]
        public void Module_TakesTheUserFromAValidFormsCookieOnly()
        {
            var ticket = new FormsAuthenticationTicket(2, "admin", System.DateTime.Now, System.DateTime.Now.AddMinutes(30), false, string.Empty);
            var cookie = FormsAuthentication.FormsCookieName + "=" + FormsAuthentication.Encrypt(ticket);

            Assert.Equal("admin", Send("GET", "/tests/who-am-i", null, out _, new NameValueCollection { { "Cookie", cookie } }));
            Assert.Equal("(anonymous)", Send("GET", "/tests/who-am-i", null, out _, new NameValueCollection { { "Cookie", cookie.Substring(0, cookie.Length - 8) + "00000000" } }));
            Assert.Equal("(anonymous)", Send("GET", "/tests/who-am-i", null, out _));
        }

        /// <summary>Answers with the user the module's forms authentication finds for the request.</summary>
        [CanonicalUrl("/tests/who-am-i")]
        internal sealed class WhoAmIHandler : IHttpHandler
        {
            public bool IsReusable => false;

            public void ProcessRequest(HttpContext context)
            {
                TestModule.Authenticate(context);
                context.Response.Write(context.User?.Identity?.IsAuthenticated == true ? context.User.Identity.Name : "(anonymous)");
            }
        }

        private sealed class TestModule : PrivobexHttpModule
        {
            public static void Authenticate(HttpContext context) => AttemptFormsAuthentication(context);
        }

        public sealed class KeyRow
        {
            public string ApiKey_Text { get; set; }
            public string ApiKey_Configuration { get; set; }
        }

        /// <summary>An endpoint of the native API: answers only a key that allows it.</summary>
        [RegexUrl("/api/echo", "(/.*)?")]
        internal sealed class EchoApiHandler : ApiKeySecuredHandler
        {
            protected override async Task ProcessRequestInternalAsync(HttpContext context, LoggedResponseStream output, WrappedApiKey apiKey)
            {
                ValidateKey(apiKey.Key);
                await Task.Delay(20); // as a handler waiting on the database: it goes on on another thread
                var bytes = Encoding.UTF8.GetBytes(context.Request.Path.Substring("/api/echo/".Length) + " for " + apiKey.KeyText);
                await output.WriteAsync(bytes, 0, bytes.Length);
            }
        }

        /// <summary>A page with two query-string arguments and a button that posts back.</summary>
        [CanonicalUrl("/tests/release")]
        [AlternateUrl("/tests/old-release", CopyQueryString = true)]
        [AlternateUrl("/tests/older-release", RedirectType = RedirectType.Temporary)]
        [PageTitle("Release")]
        internal sealed class ReleasePage : SimplePageBase
        {
            [QueryStringArgument]
            public int ReleaseId { get; set; }

            [QueryStringArgument(IsOptional = true)]
            public string Name { get; set; }

            protected override Task InitializeAsync()
            {
                var result = new Div();
                this.MainContent.Add(
                    new P("Release " + this.ReleaseId + " of " + this.Name),
                    result,
                    new PostBackButtonLink("Deploy", () => result.Controls.Add(new P("Deployed release " + this.ReleaseId))));
                return Task.CompletedTask;
            }
        }
    }
}
