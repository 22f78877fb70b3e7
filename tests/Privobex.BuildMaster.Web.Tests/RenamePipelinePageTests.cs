using System;
using System.Collections.Specialized;
using System.Net;
using System.Text.RegularExpressions;
using System.Web;
using Privobex.BuildMaster.Data;
using Privobex.BuildMaster.Extensibility.UserDirectories;
using Privobex.BuildMaster.Pipelines;
using Privobex.BuildMaster.Rafts;
using Privobex.BuildMaster.Web.Security;
using Privobex.Extensibility.RaftRepositories;
using Privobex.Web.Handlers;
using Privobex.Web.PageFree;
using Xunit;

namespace Privobex.BuildMaster.Web.Tests
{
    /// <summary>
    /// The rename dialog, reached by the "[rename]" link of the pipeline details dialog and posted as its button posts,
    /// as the program routes it, as Admin, on the schema's database.
    /// </summary>
    public sealed class RenamePipelinePageTests
    {
        private static string Run(string verb, string url, NameValueCollection form)
        {
            BuildMasterSdkConfig.Initialize();
            var web = System.Reflection.Assembly.Load("Privobex.BuildMaster.Web");
            var pages = (PageFreeHandler)Activator.CreateInstance(web.GetType("Privobex.BuildMaster.Web.WebApplication.PageFree.BuildMasterPageFreeHandler"), web);
            var html = PageHost.Run(null, verb, url, form, ctx =>
            {
                WebUserContext.SetUser(BuiltInDirectory.GetUser("Admin"));
                return pages.GetHttpHandler(new GetHandlerParams(ctx, null, null, null));
            }, out int status);
            Assert.True(status == 200, html);
            return html;
        }

        /// <summary>An application with the pipelines Release (used by release 1.0) and Second; gives the rename dialog's URL as the details dialog links it.</summary>
        private static string OpenRenameOfRelease(out int appId, out string appName)
        {
            appName = "ren-" + Guid.NewGuid().ToString("N").Substring(0, 10);
            appId = DB.Applications_CreateApplication(appName).Value;
            ApplicationCache.Invalidate();
            foreach (var name in new[] { "Release", "Second" })
                RaftItems.WriteItem(RaftItemType.Pipeline, appId, name, new Pipeline { Name = name, Stages = [new PipelineStage { Name = "Integration" }] }.ToJson());
            DB.Releases_CreateOrUpdateRelease(appId, "1.0", "Release", null);
            var id = new RaftItemId(RaftId.DefaultRaftId, appId, RaftItemType.Pipeline, "Release");
            var details = Run("GET", "/pipelines/edit-details?PipelineId=" + Uri.EscapeDataString(id.ToString()), null);
            return WebUtility.HtmlDecode(Regex.Match(details, "<a href=\"([^\"]+)\">\\[rename\\]</a>").Groups[1].Value);
        }

        /// <summary>Posts the dialog's "Rename Pipeline" button with <paramref name="newName"/> and its options as shown.</summary>
        private static string PostRename(string url, string newName)
        {
            var page = Run("GET", url, null);
            var form = new NameValueCollection
            {
                ["__EVENTTARGET"] = Regex.Match(WebUtility.HtmlDecode(page), @"__doPostBack\('([^']+)',''\);return false;"">Rename Pipeline<").Groups[1].Value,
                ["__EVENTARGUMENT"] = string.Empty,
                [Regex.Match(page, "Rename to</label>.*?<input[^>]*\\sname=\"([^\"]+)\"", RegexOptions.Singleline).Groups[1].Value] = newName
            };
            foreach (Match box in Regex.Matches(page, "<input id=\"[^\"]*\" type=\"checkbox\" name=\"([^\"]+)\" checked=\"checked\""))
                form[box.Groups[1].Value] = "on";
            foreach (Match hidden in Regex.Matches(page, "<input type=\"hidden\" name=\"(__VIEWSTATE[A-Z]*|__EVENTVALIDATION)\" id=\"[^\"]*\" value=\"([^\"]*)\""))
                form[hidden.Groups[1].Value] = HttpUtility.HtmlDecode(hidden.Groups[2].Value);
            return Run("POST", url, form);
        }

        [Fact]
        public void Rename_OpensTheRenamedPipelinesPage_AndRenamesItsRelease()
        {
            var url = OpenRenameOfRelease(out int appId, out string appName);

            var html = PostRename(url, "Renamed");

            Assert.Contains(HttpUtility.JavaScriptStringEncode("/applications/" + appId + "/pipelines/pipeline?PipelineId=Default%3a%3a" + appName + "%3a%3aPipeline%3a%3aRenamed"), html);
            Assert.Equal("Renamed", DB.Releases_GetReleaseSlim(appId, "1.0").Pipeline_Name);
        }

        [Fact]
        public void RenameToAnotherPipelinesName_IsRefusedWithItsMessage()
        {
            var url = OpenRenameOfRelease(out int appId, out _);

            var html = PostRename(url, "Second");

            Assert.Contains("Second already exists", html);
            Assert.Equal("Release", DB.Releases_GetReleaseSlim(appId, "1.0").Pipeline_Name);
        }
    }
}
