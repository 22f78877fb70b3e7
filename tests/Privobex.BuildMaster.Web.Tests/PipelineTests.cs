using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Net.Sockets;
using System.Text.RegularExpressions;
using System.Threading.Tasks;
using System.Web;
using Privobex.Web;
using Xunit;

// The service tests queue a deployment over HTTP through the same web host.
[assembly: System.Runtime.CompilerServices.InternalsVisibleTo("Privobex.BuildMaster.Service.Tests")]

namespace Privobex.BuildMaster.Web.Tests
{
    /// <summary>
    /// Requests over HTTP to a web root whose web.config registers a module derived from the library's
    /// <see cref="PrivobexHttpModule"/>, served by the integrated web server on 127.0.0.1: System.Web's pipeline runs
    /// the module, which maps each request to the handler <see cref="Privobex.Web.Handlers.DynamicHttpHandling"/> picks.
    /// </summary>
    public sealed class PipelineTests : IClassFixture<PipelineTests.WebHost>
    {
        private readonly WebHost host;

        public PipelineTests(WebHost host) => this.host = host;

        [Fact]
        public async Task ApiHandler_AnswersTheRightKeyAndRefusesAWrongOne()
        {
            var (status, body) = await this.host.SendAsync(HttpMethod.Get, "api/echo/greet?key=native-key");
            Assert.Equal(HttpStatusCode.OK, status);
            Assert.Equal("greet for native-key", body);

            (status, body) = await this.host.SendAsync(HttpMethod.Get, "api/echo/greet", header: ("X-ApiKey", "other-key"));
            Assert.Equal(HttpStatusCode.Forbidden, status);
            Assert.Equal("Use of the native API is forbidden with the specified API key.", body);
        }

        [Fact]
        public async Task Page_RoutedBoundRenderedAndPostedBack()
        {
            var (status, html) = await this.host.SendAsync(HttpMethod.Get, "tests/release?releaseId=7&name=a%26b");
            Assert.Equal(HttpStatusCode.OK, status);
            Assert.Contains("Release 7 of a&amp;b", html);

            var form = new Dictionary<string, string>
            {
                ["__EVENTTARGET"] = Regex.Match(HttpUtility.HtmlDecode(html), @"__doPostBack\('([^']+)'").Groups[1].Value,
                ["__EVENTARGUMENT"] = string.Empty
            };
            foreach (Match hidden in Regex.Matches(html, "<input type=\"hidden\" name=\"(__[A-Z]+)\" id=\"[^\"]*\" value=\"([^\"]*)\""))
            {
                if (!form.ContainsKey(hidden.Groups[1].Value))
                    form[hidden.Groups[1].Value] = HttpUtility.HtmlDecode(hidden.Groups[2].Value);
            }
            (status, html) = await this.host.SendAsync(HttpMethod.Post, "tests/release?releaseId=7&name=a%26b", form: form);
            Assert.Equal(HttpStatusCode.OK, status);
            Assert.Contains("Deployed release 7", html);
        }

        [Fact]
        public async Task UnknownUrl_IsNotFound()
        {
            var (status, _) = await this.host.SendAsync(HttpMethod.Get, "no-such-page");
            Assert.Equal(HttpStatusCode.NotFound, status);
        }

        /// <summary>A web root in a temporary folder (web.config and bin/ with this assembly), served while the tests run.</summary>
        public sealed class WebHost : System.IDisposable
        {
            private readonly Process process;
            private readonly string root;
            private readonly string url;

            public WebHost()
                : this(typeof(TestWebModule))
            {
            }

            /// <summary>A web root whose web.config registers the given module.</summary>
            internal WebHost(System.Type module)
            {
                this.root = Path.Combine(Path.GetTempPath(), "web-pipeline-test-" + System.Guid.NewGuid().ToString("N"));
                var bin = Path.Combine(this.root, "bin");
                Directory.CreateDirectory(bin);
                foreach (var file in Directory.GetFiles(System.AppDomain.CurrentDomain.BaseDirectory, "*.dll"))
                    File.Copy(file, Path.Combine(bin, Path.GetFileName(file)));
                File.WriteAllText(Path.Combine(this.root, "web.config"),
                    "<?xml version=\"1.0\"?>\n<configuration>\n  <system.web>\n    <compilation debug=\"true\" />\n    <httpModules>\n" +
                    "      <add name=\"TestModule\" type=\"" + module.FullName + ", " + module.Assembly.GetName().Name + "\" />\n" +
                    "    </httpModules>\n  </system.web>\n</configuration>\n");

                var listener = new TcpListener(IPAddress.Loopback, 0);
                listener.Start();
                var port = ((IPEndPoint)listener.LocalEndpoint).Port;
                listener.Stop();
                this.url = "http://127.0.0.1:" + port + "/";

                var exe = Path.Combine(System.AppDomain.CurrentDomain.BaseDirectory, "Privobex.BuildMaster.IntegratedWebServer.exe");
                this.process = Process.Start(new ProcessStartInfo("mono", $"\"{exe}\" --prefixes={this.url} \"--webAppPath={this.root}\"")
                {
                    UseShellExecute = false,
                    RedirectStandardOutput = true,
                    RedirectStandardError = true
                });
                this.process.BeginOutputReadLine();
                this.process.BeginErrorReadLine();
            }

            public async Task<(HttpStatusCode Status, string Body)> SendAsync(HttpMethod method, string path, (string Name, string Value)? header = null, Dictionary<string, string> form = null, (string Text, string MediaType)? body = null)
            {
                using (var client = new HttpClient(new HttpClientHandler { AllowAutoRedirect = false }) { Timeout = System.TimeSpan.FromSeconds(60) })
                {
                    for (int attempt = 0; ; attempt++)
                    {
                        var request = new HttpRequestMessage(method, this.url + path);
                        if (header != null)
                            request.Headers.Add(header.Value.Name, header.Value.Value);
                        if (form != null)
                            request.Content = new FormUrlEncodedContent(form);
                        if (body != null)
                            request.Content = new StringContent(body.Value.Text, System.Text.Encoding.UTF8, body.Value.MediaType);
                        try
                        {
                            using (var response = await client.SendAsync(request))
                                return (response.StatusCode, await response.Content.ReadAsStringAsync());
                        }
                        catch (HttpRequestException) when (attempt < 150 && !this.process.HasExited)
                        {
                            await Task.Delay(200); // the server is still starting
                        }
                    }
                }
            }

            public void Dispose()
            {
                try
                {
                    if (!this.process.HasExited)
                        this.process.Kill();
                    this.process.WaitForExit(5000);
                }
                catch (System.InvalidOperationException)
                {
                }
                try
                {
                    Directory.Delete(this.root, true);
                }
                catch (IOException)
                {
                }
            }
        }
    }

    /// <summary>The module the test web root registers: on the first request it registers this assembly's pages, handlers and API keys.</summary>
    public sealed class TestWebModule : PrivobexHttpModule
    {
        protected override Task BeginFirstRequestAsync(HttpApplication app)
        {
            RequestChainTests.EnsureRegistered();
            return Complete;
        }
    }
}
