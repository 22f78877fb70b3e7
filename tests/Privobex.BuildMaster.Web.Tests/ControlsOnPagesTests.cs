using System;
using System.Collections.Specialized;
using System.Text.RegularExpressions;
using System.Web;
using Privobex.BuildMaster.Data;
using Privobex.BuildMaster.Data.TableTypes;
using Privobex.BuildMaster.Extensibility.UserDirectories;
using Privobex.BuildMaster.Pipelines;
using Privobex.BuildMaster.Rafts;
using Privobex.BuildMaster.Web.Security;
using Privobex.Data;
using Privobex.Extensibility.RaftRepositories;
using Privobex.Extensions.Credentials;
using Privobex.Serialization;
using Privobex.Web.Handlers;
using Privobex.Web.PageFree;
using Xunit;

namespace Privobex.BuildMaster.Web.Tests
{
    /// <summary>
    /// 001's controls as the web application's own pages render them: each page behind the licence check
    /// run through its handler as the program routes it (as <see cref="WebApplicationTests"/> does), on data
    /// stored in the schema first.
    /// </summary>
    public class ControlsOnPagesTests
    {
        private static readonly PageFreeHandler Pages = new PageFreeHandler(System.Reflection.Assembly.Load("Privobex.BuildMaster.Web"));

        private static string Get(string url) => System.Text.RegularExpressions.Regex.Replace(Render(url), @">\s+<", "><");

        /// <summary>The page at the URL as Admin (the form posted back when given), through the page router (the other page test classes use it too).</summary>
        internal static string Render(string url, NameValueCollection form = null)
        {
            BuildMasterSdkConfig.Initialize(); // as the module's first request does
            var html = PageHost.Run(null, form == null ? "GET" : "POST", url, form, ctx =>
            {
                WebUserContext.SetUser(BuiltInDirectory.GetUser("Admin"));
                return Pages.GetHttpHandler(new GetHandlerParams(ctx, null, null, null));
            }, out int status);
            Assert.True(status == 200, status + ": " + html);
            return html;
        }

        /// <summary>The secure credentials screen opens a stored credential in 001's credentials editor.</summary>
        [Fact]
        public void EditSecureCredentialsPage_ShowsTheStoredCredentialButNotItsSecret()
        {
            var name = "cred-" + Guid.NewGuid().ToString("N").Substring(0, 8);
            var stored = new UsernamePasswordCredentials { UserName = "alice", Password = AH.CreateSecureString("s3cret") };
            var id = DB.Credentials_CreateOrUpdateCredential(name, null, null, null, Persistence.SerializeToPersistedObjectXml(stored), null).Value;

            var html = Get("/secure-credentials/edit?CredentialId=" + id);

            Assert.Contains("Edit " + name + " Secure Credential", html);
            Assert.Matches("<label class=\"label\">User name:</label><div class=\"field\"><input type=\"text\" value=\"alice\" name=\"[^\"]+\" />", html);
            // A stored secret is never written back to the browser; the field says it is kept.
            Assert.Matches("<label class=\"label\">Password:</label><div class=\"field\"><input placeholder=\"unchanged\" type=\"password\"", html);
            Assert.DoesNotContain("s3cret", html);
        }

        /// <summary>An application's builds list shows a build's latest deployment: its date, linked to the execution, in the execution's status.</summary>
        [Fact]
        public void BuildsPage_ShowsTheLatestDeploymentOfABuild()
        {
            var appId = DB.Applications_CreateApplication("lb-" + Guid.NewGuid().ToString("N").Substring(0, 8)).Value;
            RaftItems.WriteItem(new RaftItemId(RaftId.DefaultRaftId, appId, RaftItemType.Pipeline, "Release"), new Pipeline { Name = "Release", Stages = [new PipelineStage { Name = "Integration" }] }.ToJson());
            var buildId = DB.Builds_CreateBuild<DeploymentVariableEntry>(appId, null, null, [], "Release", null, null).Value;
            var executionId = DB.Executions_CreatePipelineStageDeploymentExecution<DeploymentVariableEntry>(DB.Builds_PromoteBuild(buildId, null, YNIndicator.No, "Integration"), null, [], null, null).Value;
            DB.Executions_CompleteExecution(executionId, "S");

            var html = Get("/builds?ApplicationId=" + appId);

            Assert.Contains("<span class=\"info-block success\"><a href=\"/executions/execution-details?ExecutionId=" + executionId + "\">", html);
        }

        /// <summary>A private key is taken in a multi-line field, which keeps the lines of a pasted PEM key (a password input drops them).</summary>
        [Fact]
        public void CreatePrivateKeyPage_TakesTheKeyInAMultiLineField()
        {
            var html = Get("/secure-credentials/create-private-key");

            Assert.Contains("<label class=\"label\">Private key:</label><div class=\"field\"><textarea ", html);
        }

        /// <summary>A multi-line text box (the application's description) writes its text as stored, with none of the page's indenting inside.</summary>
        [Fact]
        public void ApplicationBasicSettingsPage_WritesTheDescriptionAsStored()
        {
            var appId = DB.Applications_CreateApplication("desc-" + Guid.NewGuid().ToString("N").Substring(0, 8), Application_Description: "# Accounts");
            ApplicationCache.Invalidate();

            var html = Render("/applications/" + appId + "/settings/basic");

            Assert.Matches("<textarea[^>]*>\r?\n# Accounts</textarea>", html);
        }

        /// <summary>
        /// The recurring build page saves "Daily, every 5 minutes" posted as its form does: its monthly radio group, none of
        /// whose radios is checked (so none is posted), passes event validation; then its dialog closes.
        /// </summary>
        [Fact]
        public void RecurringBuildPage_SavesADailyScheduleWithNoMonthlyOptionChecked_AndClosesItsDialog()
        {
            var name = "every5-" + Guid.NewGuid().ToString("N").Substring(0, 8);
            var appId = DB.Applications_CreateApplication(name).Value;
            ApplicationCache.Invalidate();
            var url = "/applications/" + appId + "/builds/recurring-build";
            var page = Render(url);
            string Match(string pattern) => HttpUtility.HtmlDecode(Regex.Match(page, pattern).Groups[1].Value);

            var closing = Render(url, new NameValueCollection
            {
                ["__EVENTTARGET"] = Match("__doPostBack\\(&#39;([^&]+)&#39;,&#39;&#39;\\);return false;\">Save Build Trigger"),
                ["__VIEWSTATE"] = Match("id=\"__VIEWSTATE\" value=\"([^\"]*)\""),
                ["__EVENTVALIDATION"] = Match("id=\"__EVENTVALIDATION\" value=\"([^\"]*)\""),
                [Match("maxlength=\"100\" name=\"([^\"]+)\"")] = name,
                ["ddlFrequency"] = "Daily",
                ["chkDailyFrequency"] = "chkDailyFrequency_Recur",
                ["ddlDailyFrequency_Recur_DayInterval"] = "5",
                ["ddlDailyFrequency_Recur_DayInterval_Units"] = "Minutes",
                [Match("between <input type=\"text\" name=\"([^\"]+)\"")] = "12:00 AM",
                [Match(" and <input type=\"text\" name=\"([^\"]+)\"")] = "11:55 PM"
            });

            var schedule = Assert.Single(DB.Context.Default.BuildSchedules_GetBuildSchedules(appId, null));
            Assert.Equal((name, "Daily", 5), (schedule.Schedule_Name, schedule.Recurrence_Type, schedule.DailyInterval_Minutes));
            Assert.Contains("p.$.inedojq_frameddialog_close(options);", closing);
        }

        /// <summary>
        /// The older recurring build page saves "monthly on the second Tuesday, every 45 minutes" as chosen: the week
        /// type, and a minute interval from the list its script builds in the browser (not the hour list served).
        /// </summary>
        [Fact]
        public void OlderRecurringBuildPage_SavesTheWeekTypeAndAMinuteInterval()
        {
            var name = "older-" + Guid.NewGuid().ToString("N").Substring(0, 8);
            var appId = DB.Applications_CreateApplication(name).Value;
            ApplicationCache.Invalidate();
            BuildMasterSdkConfig.Initialize();
            string Run(NameValueCollection form) => PageHost.Run(null, form == null ? "GET" : "POST", "/Applications/Builds/RecurringBuild.aspx?applicationId=" + appId, form, ctx =>
            {
                WebUserContext.SetUser(BuiltInDirectory.GetUser("Admin"));
                return new WebApplication.Applications.Builds.RecurringBuild();
            }, out _);
            var page = Run(null);
            string Match(string pattern) => HttpUtility.HtmlDecode(Regex.Match(page, pattern).Groups[1].Value);

            Run(new NameValueCollection
            {
                ["__VIEWSTATE"] = Match("id=\"__VIEWSTATE\" value=\"([^\"]*)\""),
                ["__EVENTVALIDATION"] = Match("id=\"__EVENTVALIDATION\" value=\"([^\"]*)\""),
                [Match("<input type=\"submit\" name=\"([^\"]+)\" value=\"Save Automatic Build\"")] = "Save Automatic Build",
                [Match("maxlength=\"100\" name=\"([^\"]+)\"")] = name,
                ["ddlFrequency"] = "Monthly",
                ["MonthlyGroup"] = Match("name=\"MonthlyGroup\" value=\"([^\"]+)\" /><label[^>]*>the </label>"),
                [Match("<label[^>]*>the </label><select name=\"([^\"]+)\"")] = "Second",
                [Match("<label[^>]*>the </label><select name=\"[^\"]+\">[\\s\\S]*?</select><select name=\"([^\"]+)\"")] = "2",
                ["chkDailyFrequency"] = "chkDailyFrequency_Recur",
                ["ddlDailyFrequency_Recur_DayInterval"] = "45",
                ["ddlDailyFrequency_Recur_DayInterval_Units"] = "Minutes",
                [Match("between <input type=\"text\" name=\"([^\"]+)\"")] = "8:00 AM",
                [Match(" and <input type=\"text\" name=\"([^\"]+)\"")] = "5:00 PM"
            });

            var schedule = Assert.Single(DB.Context.Default.BuildSchedules_GetBuildSchedules(appId, null));
            Assert.Equal(("Monthly", "Second", (int?)2, (int?)45), (schedule.Recurrence_Type, schedule.RecurrenceMonthlyRelativityWeek_Type, (int?)schedule.RecurrenceMonthlyRelativityWeekDay_Value, (int?)schedule.DailyInterval_Minutes));
        }

        /// <summary>The server page's script finds its server type list by the list's ID: the list has one, which its markup and its postback share.</summary>
        [Fact]
        public void ServerPage_ScriptFindsTheServerTypeListByItsId()
        {
            var html = Get("/servers/edit");

            var id = Regex.Match(html, @"\$\('#([^']*)'\)\.change\(function\(\)\{\$\('#remote'\)\.hide\(\);").Groups[1].Value;
            Assert.Contains("<select id=\"" + id + "\" name=\"" + id + "\"><option value=\"windows\"", html);
        }

        /// <summary>An older page without markup (the extension gallery) draws its inputs in a form of its own, listing the loaded extensions.</summary>
        [Fact]
        public void OlderExtensionsPage_ListsTheLoadedExtensionsInAForm()
        {
            var html = Get("/administration/extensions-forold");

            Assert.StartsWith("<form method=\"post\"", html.TrimStart());
            Assert.Contains("<b>BuildMasterExtensions</b>", html);
        }
    }
}
