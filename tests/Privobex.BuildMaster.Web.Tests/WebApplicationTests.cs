using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Net.Sockets;
using System.Text.RegularExpressions;
using System.Threading.Tasks;
using Privobex.BuildMaster.Data;
using Privobex.BuildMaster.Extensibility.UserDirectories;
using Privobex.BuildMaster.Web.Security;
using Privobex.Web.Handlers;
using Privobex.Web.PageFree;
using Privobex.Serialization;
using Xunit;
using ApiKey = Privobex.BuildMaster.ApiKeys.ApiKey;

namespace Privobex.BuildMaster.Web.Tests
{
    /// <summary>
    /// The web application as it is started: a copy of 003's web root (web.config registering
    /// BuildMasterHttpModule, bin/) served by the integrated web server on 127.0.0.1, against the
    /// database BUILDMASTER_POSTGRES_CONNECTION_STRING names (tests/run sets it; the schema has no
    /// licence key).
    /// </summary>
    public sealed class WebApplicationTests : IClassFixture<WebApplicationTests.WebAppHost>
    {
        private readonly WebAppHost host;

        public WebApplicationTests(WebAppHost host) => this.host = host;

        [Fact]
        public async Task LogIn_AsAdmin_SetsTheAuthenticationCookie()
        {
            var (client, cookies) = this.host.CreateClient();
            var response = await LogInAsync(client, "Admin", "Admin");

            Assert.Equal(HttpStatusCode.Found, response.StatusCode);
            Assert.Contains(cookies.GetCookies(this.host.BaseUri).Cast<Cookie>(), c => c.Name == ".BUILDMASTERAUTH");
        }

        [Fact]
        public async Task LogIn_WithAWrongPassword_IsRefused()
        {
            var (client, cookies) = this.host.CreateClient();
            var response = await LogInAsync(client, "Admin", "not-the-password");

            Assert.Equal(HttpStatusCode.OK, response.StatusCode);
            Assert.Contains("Your login attempt was not successful", await response.Content.ReadAsStringAsync());
            Assert.DoesNotContain(cookies.GetCookies(this.host.BaseUri).Cast<Cookie>(), c => c.Name == ".BUILDMASTERAUTH");
        }

        [Fact]
        public async Task PageBehindTheLicenceCheck_WithNoLicenceKey_LeadsToTheLicensingPage()
        {
            var (client, _) = this.host.CreateClient();
            await LogInAsync(client, "Admin", "Admin");

            var response = await client.GetAsync("/all-applications");

            Assert.Equal(HttpStatusCode.Found, response.StatusCode);
            Assert.Equal("/administration/licensing", response.Headers.Location.OriginalString.Split('?')[0]);
        }

        [Fact]
        public async Task Api_WithAKey_AnswersWithoutALogIn()
        {
            var key = "web-app-" + Guid.NewGuid().ToString("N");
            DB.ApiKeys_CreateOrUpdateApiKey(key, null, Persistence.SerializeToPersistedObjectXml(new ApiKey { AllowNativeApi = true }));
            DB.Applications_CreateApplication(key);
            var (client, _) = this.host.CreateClient();

            var request = new HttpRequestMessage(HttpMethod.Get, "/api/json/Applications_GetApplications");
            request.Headers.Add("X-ApiKey", key);
            var response = await client.SendAsync(request);

            Assert.Equal(HttpStatusCode.OK, response.StatusCode);
            Assert.Contains("\"" + key + "\"", await response.Content.ReadAsStringAsync());
        }

        /// <summary>
        /// The home page fetches its active releases into a block of its own (its data method checks the user's
        /// privileges after awaiting the database), and its header offers the application navigator.
        /// </summary>
        [Fact]
        public async Task HomePage_LoadsItsActiveReleasesIntoItsBlock_AndShowsTheApplicationNavigator()
        {
            var name = "web-app-home-" + Guid.NewGuid().ToString("N");
            var appId = DB.Applications_CreateApplication(name);
            DB.Releases_CreateOrUpdateRelease(appId, "1.0", null, null);
            var buildId = DB.Builds_CreateBuild<Data.TableTypes.DeploymentVariableEntry>(appId, DB.Releases_GetReleaseSlim(appId, "1.0").Release_Id, null, [], null, null, null);
            DB.Builds_PromoteBuild(buildId, null, Privobex.Data.YNIndicator.Yes, "Integration", Privobex.Data.YNIndicator.Yes);
            var (client, _) = this.host.CreateClient();
            await LogInAsync(client, "Admin", "Admin");

            var html = await client.GetStringAsync("/");

            var load = Regex.Match(html, @"\$\('#([^']*)'\)\.html\(h\)\.load\('([^']*/GetActiveReleases)'");
            Assert.True(load.Success);
            Assert.NotEqual(string.Empty, load.Groups[1].Value);
            Assert.Contains("<div id=\"" + load.Groups[1].Value + "\">", html);
            Assert.Contains("$('#privobex-bm-appnav').inedobm_appnav(", html);
            Assert.Contains(">" + name + "</a>", await client.GetStringAsync(load.Groups[2].Value));
        }

        [Fact]
        public async Task ReleasesApi_WithAGrantingKey_RejectsABuild_AndRefusesAKeyWithoutTheGrant()
        {
            var name = "web-app-rel-" + Guid.NewGuid().ToString("N");
            DB.ApiKeys_CreateOrUpdateApiKey(name, null, Persistence.SerializeToPersistedObjectXml(new ApiKey { AllowReleaseAndPackageDeploymentApi = true }));
            DB.ApiKeys_CreateOrUpdateApiKey(name + "-vars", null, Persistence.SerializeToPersistedObjectXml(new ApiKey { AllowVariablesManagementApi = true }));
            var appId = DB.Applications_CreateApplication(name);
            DB.Releases_CreateOrUpdateRelease(appId, "1.0", null, null);
            DB.Builds_CreateBuild<Data.TableTypes.DeploymentVariableEntry>(appId, DB.Releases_GetReleaseSlim(appId, "1.0").Release_Id, null, [], null, null, null);
            var (client, _) = this.host.CreateClient();

            var form = new FormUrlEncodedContent(new Dictionary<string, string> { ["key"] = name, ["applicationName"] = name, ["releaseNumber"] = "1.0", ["packageNumber"] = "1" });
            var response = await client.PostAsync("/api/releases/packages/reject", form);
            var body = await response.Content.ReadAsStringAsync();

            Assert.True(response.StatusCode == HttpStatusCode.OK, body);
            Assert.Equal("rejected", (string)Newtonsoft.Json.Linq.JObject.Parse(body)["status"]);
            response = await client.GetAsync("/api/releases?key=" + name + "-vars");
            Assert.Equal(HttpStatusCode.Forbidden, response.StatusCode);
        }

        /// <summary>
        /// The client libraries (npm packages the build copies into the web root) and the screens' own scripts,
        /// served with their content at the paths the pages include them by.
        /// </summary>
        [Theory]
        [InlineData("/resources/jQuery/jquery-ui/jquery-ui.min.js", "dialog")]
        [InlineData("/resources/jQuery/select2/select2.min.js", "formatResult")]
        [InlineData("/Resources/jQuery/stupidtable.js", "stupidtable")]
        [InlineData("/resources/jQuery/jquery.timepicker/jquery.timepicker.min.js", "timepicker")]
        [InlineData("/pages/builds/manualapprovalchecklist.cs.js", "ManualApprovalChecklist")]
        [InlineData("/resources/mapped/Controls/ReleasePicker.js", "inedobmx_ReleasePicker")]
        [InlineData("/controls/layout/autoformfieldtabs.cs.js", "AutoFormFieldTabs")]
        [InlineData("/resources/PrivobexLib/scripts/ah.js", "AhValidation")]
        [InlineData("/resources/PrivobexLib/jQuery/inedojq/inedojq_frameddialog.js", "$.fn.inedojq_frameddialog")]
        [InlineData("/resources/mapped/Controls/ColorPicker.js", "$.fn.ColorPicker")]
        [InlineData("/pages/executions/executiondetailspage.cs.js", "BmOtterScriptExecutionDetailsPage")]
        [InlineData("/resources/mapped/Pages/ConfigFiles/DeployConfigurationFilePage.js", "BmDeployConfigurationFilePage_Init")]
        [InlineData("/Resources/jQuery/inedobm/inedobm_sortableex.js", "$.fn.inedobm_sortableex")]
        [InlineData("/pages/administration/security/effectiveprivilegespage.cs.js", "EffectivePrivilegesPage")]
        [InlineData("/pages/administration/environments/servers/serverdetailspage.cs.js", "ServerDetailsPage")]
        [InlineData("/pages/administration/security/createoredittaskpage.cs.js", "CreateOrEditTaskPage")]
        [InlineData("/pages/administration/security/createoreditrolepage.cs.js", "CreateOrEditRolePage")]
        [InlineData("/pages/loginpage.cs.js", "#auto-login")]
        public async Task ClientScript_IsServedWhereThePagesIncludeIt(string url, string defines)
        {
            var (client, _) = this.host.CreateClient();

            var response = await client.GetAsync(url);
            if (response.StatusCode == HttpStatusCode.MovedPermanently)
                response = await client.GetAsync(response.Headers.Location);

            Assert.Equal(HttpStatusCode.OK, response.StatusCode);
            Assert.Contains(defines, await response.Content.ReadAsStringAsync());
        }

        /// <summary>A page that fails is answered in place by the module's Server Error page (its status, no redirect to /error).</summary>
        [Fact]
        public async Task PageThatFails_IsAnsweredInPlaceByTheServerErrorPage()
        {
            var (client, _) = this.host.CreateClient();
            await LogInAsync(client, "Admin", "Admin");

            var response = await client.GetAsync("/administration/error-log/entry?MessageId=-1");

            Assert.Equal(HttpStatusCode.InternalServerError, response.StatusCode);
            Assert.Contains("<title>Server Error</title>", await response.Content.ReadAsStringAsync());
        }

        /// <summary>Behind the licence check (which the module applies before the handler runs), the page itself as the program routes it.</summary>
        [Fact]
        public void PageBehindTheLicenceCheck_RenderedThroughItsHandler_ListsTheApplications()
        {
            var name = "web-app-page-" + Guid.NewGuid().ToString("N");
            DB.Applications_CreateApplication(name);
            ApplicationCache.Invalidate(); // as the application pages do after a change
            BuildMasterSdkConfig.Initialize(); // as the module's first request does: the user context the page checks
            var pages = new PageFreeHandler(System.Reflection.Assembly.Load("Privobex.BuildMaster.Web"));

            var html = PageHost.Run(null, "GET", "/all-applications", null, ctx =>
            {
                WebUserContext.SetUser(BuiltInDirectory.GetUser("Admin"));
                return pages.GetHttpHandler(new GetHandlerParams(ctx, null, null, null));
            }, out int status);

            Assert.Equal(200, status);
            Assert.Contains(">" + name + "</a>", html);
        }

        /// <summary>Behind the licence check, an application's page under /applications/{id}/ as the module's router serves it.</summary>
        [Fact]
        public void ApplicationPage_UnderItsApplicationsPath_ShowsThatApplication()
        {
            var name = "web-app-overview-" + Guid.NewGuid().ToString("N");
            var id = DB.Applications_CreateApplication(name);
            ApplicationCache.Invalidate();
            BuildMasterSdkConfig.Initialize();
            var web = System.Reflection.Assembly.Load("Privobex.BuildMaster.Web");
            var pages = (PageFreeHandler)Activator.CreateInstance(web.GetType("Privobex.BuildMaster.Web.WebApplication.PageFree.BuildMasterPageFreeHandler"), web);

            var html = PageHost.Run(null, "GET", "/applications/" + id + "/overview", null, ctx =>
            {
                WebUserContext.SetUser(BuiltInDirectory.GetUser("Admin"));
                return pages.GetHttpHandler(new GetHandlerParams(ctx, null, null, null));
            }, out int status);

            Assert.Equal(200, status);
            Assert.Contains(name + " Overview", html);
        }

        /// <summary>The issue create page follows the issue tracker settings page's toggle of internal issues (on for a new application).</summary>
        [Fact]
        public void CreateIssuePage_FollowsTheIssueTrackerSettingsToggle()
        {
            var id = DB.Applications_CreateApplication("web-issues-" + Guid.NewGuid().ToString("N")).Value;
            BuildMasterSdkConfig.Initialize();
            var web = System.Reflection.Assembly.Load("Privobex.BuildMaster.Web");
            var pages = (PageFreeHandler)Activator.CreateInstance(web.GetType("Privobex.BuildMaster.Web.WebApplication.PageFree.BuildMasterPageFreeHandler"), web);
            string createPage() => PageHost.Run(null, "GET", "/applications/" + id + "/issues/edit", null, ctx =>
            {
                WebUserContext.SetUser(BuiltInDirectory.GetUser("Admin"));
                return pages.GetHttpHandler(new GetHandlerParams(ctx, null, null, null));
            });

            var enabled = createPage();
            DB.Applications_SetIssueTracker(id, null, null, null, Privobex.Data.YNIndicator.No);
            ApplicationCache.Invalidate(); // as the toggle does

            Assert.Contains("Create Issue", enabled);
            Assert.DoesNotContain("does not allow creating", enabled);
            Assert.Contains("does not allow creating", createPage());
        }

        /// <summary>The advanced settings page's restart (its data URL) unloads the application's domain; the same server then serves a fresh one.</summary>
        [Fact]
        public async Task Restart_FromTheAdvancedSettingsPage_LeavesTheSameServerServingTheApplication()
        {
            var (client, _) = this.host.CreateClient();
            await LogInAsync(client, "Admin", "Admin");
            var page = await client.GetStringAsync("/administration/all-settings");

            var response = await client.PostAsync(Regex.Match(page, "\"DataUrl\":\"([^\"]+)\"").Groups[1].Value, new StringContent(string.Empty));
            Assert.Equal(HttpStatusCode.OK, response.StatusCode);

            // The old domain answers until it unloads; then the server starts the application in a fresh one (slow on
            // a busy machine: the whole suite runs at once).
            bool down = false, up = false;
            for (var until = DateTime.UtcNow.AddMinutes(2); DateTime.UtcNow < until && !up;)
            {
                try
                {
                    using var health = await client.GetAsync("/health");
                    up = down && health.StatusCode == HttpStatusCode.OK;
                }
                catch (HttpRequestException)
                {
                    down = true;
                }
                await Task.Delay(100);
            }
            Assert.True(up);
        }

        /// <summary>The advanced settings page saves a time span setting as the page shows it (its script posts the text).</summary>
        [Fact]
        public async Task AdvancedSettingsPage_SavesATimeSpanSettingAsItShowsIt()
        {
            var (client, _) = this.host.CreateClient();
            await LogInAsync(client, "Admin", "Admin");
            var page = await client.GetStringAsync("/administration/all-settings");

            var response = await client.PostAsync(Regex.Match(page, "\"SaveSettingUrl\":\"([^\"]+)\"").Groups[1].Value,
                new StringContent("{\"name\":\"Web.FormsAuthenticationTimeout\",\"newValue\":\"00:30:00\"}", System.Text.Encoding.UTF8, "application/json"));

            Assert.Equal(HttpStatusCode.OK, response.StatusCode);
            Assert.Equal("30", DB.Configuration_GetConfiguration().Single(c => c.Key_Name == "Web.FormsAuthenticationTimeout").Value_Text);
        }

        /// <summary>Posts the log-in form back the way its button does (WebForms postback of the page's own fields).</summary>
        private static async Task<HttpResponseMessage> LogInAsync(HttpClient client, string userName, string password)
        {
            var page = await client.GetStringAsync("/log-in");
            var fields = new List<KeyValuePair<string, string>>();
            foreach (Match m in Regex.Matches(page, "<input[^>]*type=\"hidden\"[^>]*>"))
                fields.Add(new KeyValuePair<string, string>(Attribute(m.Value, "name"), WebUtility.HtmlDecode(Attribute(m.Value, "value") ?? string.Empty)));
            fields.RemoveAll(f => f.Key == "__EVENTTARGET" || f.Key == "__EVENTARGUMENT");
            fields.Add(new KeyValuePair<string, string>(InputName(page, "login-user"), userName));
            fields.Add(new KeyValuePair<string, string>(InputName(page, "login-password"), password));
            var target = Regex.Match(page, "__doPostBack\\(&#39;([^&]+)&#39;|__doPostBack\\('([^']+)'");
            fields.Add(new KeyValuePair<string, string>("__EVENTTARGET", target.Groups[1].Success ? target.Groups[1].Value : target.Groups[2].Value));
            fields.Add(new KeyValuePair<string, string>("__EVENTARGUMENT", string.Empty));

            return await client.PostAsync("/log-in", new FormUrlEncodedContent(fields));
        }

        private static string InputName(string page, string id)
        {
            var input = Regex.Match(page, "<input[^>]*id=\"" + Regex.Escape(id) + "\"[^>]*>");
            Assert.True(input.Success, "The log-in page has no " + id + " field.");
            return Attribute(input.Value, "name");
        }

        private static string Attribute(string tag, string name)
        {
            var m = Regex.Match(tag, "\\s" + name + "=\"([^\"]*)\"");
            return m.Success ? m.Groups[1].Value : null;
        }

        public sealed class WebAppHost : IDisposable
        {
            private readonly Process process;
            private readonly string root;

            public WebAppHost()
            {
                var repo = AppDomain.CurrentDomain.BaseDirectory;
                while (!File.Exists(Path.Combine(repo, "BuildMaster.slnx")))
                    repo = Path.GetDirectoryName(repo.TrimEnd(Path.DirectorySeparatorChar));
                var source = Path.Combine(repo, "Privobex.BuildMaster.Web", "web");

                this.root = Path.Combine(Path.GetTempPath(), "web-app-test-" + Guid.NewGuid().ToString("N"));
                foreach (var file in Directory.GetFiles(source, "*", SearchOption.AllDirectories))
                {
                    var target = Path.Combine(this.root, file.Substring(source.Length + 1));
                    Directory.CreateDirectory(Path.GetDirectoryName(target));
                    File.Copy(file, target);
                }

                var listener = new TcpListener(IPAddress.Loopback, 0);
                listener.Start();
                var port = ((IPEndPoint)listener.LocalEndpoint).Port;
                listener.Stop();
                this.BaseUri = new Uri("http://127.0.0.1:" + port + "/");

                var exe = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Privobex.BuildMaster.IntegratedWebServer.exe");
                this.process = Process.Start(new ProcessStartInfo("mono", $"\"{exe}\" --prefixes={this.BaseUri} \"--webAppPath={this.root}\"")
                {
                    UseShellExecute = false,
                    RedirectStandardOutput = true,
                    RedirectStandardError = true
                });
                this.process.BeginOutputReadLine();
                this.process.BeginErrorReadLine();

                // The first request initializes the application (extensions, plan validator, API keys).
                using var client = new HttpClient { Timeout = TimeSpan.FromSeconds(120) };
                for (int attempt = 0; ; attempt++)
                {
                    try
                    {
                        client.GetAsync(new Uri(this.BaseUri, "/log-in")).GetAwaiter().GetResult().Dispose();
                        break;
                    }
                    catch (HttpRequestException) when (attempt < 150 && !this.process.HasExited)
                    {
                        System.Threading.Thread.Sleep(200); // the server is still starting
                    }
                }
            }

            public Uri BaseUri { get; }

            public (HttpClient Client, CookieContainer Cookies) CreateClient()
            {
                var cookies = new CookieContainer();
                var client = new HttpClient(new HttpClientHandler { CookieContainer = cookies, AllowAutoRedirect = false })
                {
                    BaseAddress = this.BaseUri,
                    Timeout = TimeSpan.FromSeconds(120)
                };
                return (client, cookies);
            }

            public void Dispose()
            {
                if (!this.process.HasExited)
                    this.process.Kill();
                this.process.WaitForExit(5000);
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
}
