using System.IO;
using System.Web.UI;
using System.Web.UI.HtmlControls;
using System.Linq;
using System.Text.RegularExpressions;
using Privobex.BuildMaster.Data;
using Privobex.BuildMaster.Extensibility.Operations.SourceControl;
using Privobex.BuildMaster.Extensibility.UserDirectories;
using Privobex.BuildMaster.Web.Controls;
using Privobex.BuildMaster.Web.Security;
using Privobex.Serialization;
using Privobex.Web.ClientResources;
using Privobex.Web;
using Privobex.Web.Handlers;
using Xunit;

namespace Privobex.BuildMaster.Web.Tests
{
    /// <summary>001's pickers and editors that came into the build last, on the schema's database.</summary>
    public class OlderControlsOnSchemaTests
    {
        /// <summary>A page that holds the given controls in its form.</summary>
        private sealed class HostPage : Page, IClientResourceHost
        {
            private readonly ClientResourceManager resources = new ClientResourceManager();
            private readonly Control[] controls;

            public HostPage(params Control[] controls) => this.controls = controls;

            public void IncludeClientResource(IClientResource resource) => this.resources.IncludeClientResource(resource);

            protected override void OnInit(System.EventArgs e)
            {
                var form = new HtmlForm { ID = "form" };
                this.Controls.Add(form);
                foreach (var control in this.controls)
                    form.Controls.Add(control);
                base.OnInit(e);
            }
        }

        private static string Request(string url, bool signedIn = true)
            => PageHost.Run(null, "GET", url, null, ctx =>
            {
                if (signedIn)
                    WebUserContext.SetUser(BuiltInDirectory.GetUser("Admin"));
                return DynamicHttpHandling.GetHttpHandler(new GetHandlerParams(ctx, null, null, null));
            });

        [Fact]
        public void PrincipalPicker_SearchUrlFindsTheBuiltInAdmin()
        {
            BuildMasterSdkConfig.Initialize();
            var directoryId = DB.UserDirectories_CreateOrUpdateDirectory("Built-in " + System.Guid.NewGuid().ToString("N"), Persistence.SerializeToPersistedObjectXml(new BuiltInDirectory())).Value;
            var picker = new PrincipalPicker { ID = "owner", DirectoryId = directoryId, PrincipalTypeFilter = PrincipalPickerFilter.User };
            var html = new StringWriter();
            using (var writer = new SlimHtmlTextWriter(html))
                picker.WriteHtml(writer);

            var url = Regex.Match(html.ToString(), "\"url\":\"([^\"]+)\"").Groups[1].Value;
            Assert.Contains("\"directoryId\":" + directoryId, html.ToString());

            var found = Request(url + "?term=adm&typeFilter=1&directoryId=" + directoryId);
            Assert.Contains("\"id\":\"Admin\"", found);
            Assert.Contains("\"type\":\"U\"", found);
            // Groups are left out when the filter asks for users only.
            Assert.DoesNotContain("\"type\":\"G\"", found);
            Assert.Throws<System.Security.SecurityException>(() => Request(url + "?term=adm&typeFilter=1&directoryId=" + directoryId, signedIn: false));
        }
        [Fact]
        public void Timeline2_SharesTheWidthAndOpensLinkedStepsInADialog()
        {
            var id = DB.Applications_CreateApplication("timeline " + System.Guid.NewGuid().ToString("N"));
            var app = DB.Applications_GetApplications(null).Single(a => a.Application_Id == id);
            var timeline = new Timeline2(
                new TimelineItem2 { Title = app.Application_Name, Status = StatusType.Success, Href = "/applications/" + id, OpenModal = true, ModalWidth = 500, RefreshOnClose = true },
                new TimelineItem2 { Title = "Deploy", Href = "/deploy", Enabled = false });

            var html = timeline.ToString();

            Assert.Equal(2, Regex.Matches(html, "width: 50%;").Count);
            Assert.Contains("<hr", html);
            Assert.Contains("status-success.svg", html);
            Assert.Contains(">" + app.Application_Name + "</a>", html);
            Assert.Contains("onclick=\"$.inedojq_frameddialog(this.href,{resizable: false,refreshOnClose: true,width:500});return false;\"", html);
            // A disabled step is a plain title, not a link.
            Assert.DoesNotContain("/deploy", html);
        }
        [Fact]
        public void ActionProviderPicker_OffersTheStoredProvidersOfItsType()
        {
            var name = "scm " + System.Guid.NewGuid().ToString("N");
            var id = StoredProcs.Providers_CreateOrUpdateProvider(null, Domains.ProviderTypes.SourceControl, null, name, null, "<GitProvider Assembly=\"Nowhere\" />", Domains.YN.No).Execute().Value;
            StoredProcs.Providers_CreateOrUpdateProvider(null, Domains.ProviderTypes.IssueTracking, null, "issues " + name, null, "<Tracker />", Domains.YN.No).Execute();
            var picker = new ActionProviderPicker { ProviderTypeCode = Domains.ProviderTypes.SourceControl, ProviderName = "typed", GetExtensionTypeUrl = t => "/icons/" + t };

            var html = PageHost.Get(new HostPage(picker));

            Assert.Contains("$('#bm-action-provider-picker').inedobm_actionproviderpicker({\"data\":[{\"id\":\"n:typed\",\"text\":\"typed\"}", html);
            Assert.Contains("{\"id\":" + id + ",\"text\":\"" + name + "\",\"iconUrl\":\"/icons/GitProvider,Nowhere\",\"requiredServerId\":null}", html);
            Assert.DoesNotContain("issues " + name, html);
            // The source control providers' names are what the older operations suggest.
            Assert.Contains(name, ((Privobex.BuildMaster.Web.Controls.ISuggestionProvider)new SourceControlProviderNameSuggestionProvider()).GetSuggestionsAsync(null).Result);
        }
        [Fact]
        public void ActionServerPicker_OffersTheEnvironmentsServersFirst()
        {
            var suffix = System.Guid.NewGuid().ToString("N").Substring(0, 8);
            var inEnvironment = DB.Servers_CreateOrUpdateServer("picked " + suffix).Value;
            var other = DB.Servers_CreateOrUpdateServer("other " + suffix).Value;
            var environmentId = DB.Environments_CreateOrUpdateEnvironment("Env " + suffix, inEnvironment.ToString()).Value;
            var picker = new ActionServerPicker { ID = "server", EnvironmentId = environmentId, ShowNotSpecified = true };

            var html = PageHost.Get(new HostPage(picker));

            Assert.Contains("$('#server').inedobm_actionserverpicker({\"servers\":[{\"text\":\"Env " + suffix + " Servers\",\"children\":[{\"id\":\"" + inEnvironment + "\",\"text\":\"picked " + suffix + "\",\"type\":\"S\"}]},{\"text\":\"Servers\",", html);
            Assert.Contains("{\"id\":\"" + other + "\",\"text\":\"other " + suffix + "\",\"type\":\"S\"}", html);
            Assert.Contains("\"placeholderText\":\"(not selected)\",\"allowClear\":true", html);
        }
        private sealed class DeployableEditor : Privobex.BuildMaster.Web.Controls.Extensions.ActionEditorBase
        {
            public override void BindToForm(Privobex.BuildMaster.Extensibility.Actions.ActionBase extension) { }
            public override Privobex.BuildMaster.Extensibility.Actions.ActionBase CreateFromForm() => null;
            public int Deployable => this.DeployableId;
        }

        [Fact]
        public void LegacyActionEditor_FindsItsPlansDeployableByName()
        {
            var applicationId = (int)DB.Applications_CreateApplication("deployables " + System.Guid.NewGuid().ToString("N"));
            var deployableId = StoredProcs.Applications_CreateOrUpdateDeployable(null, applicationId, "Web", Domains.DeployableTypes.Other).Execute().Value;
            var editor = new DeployableEditor();
            // The editor host gives the editor its context (the plan being edited) before it is shown.
            typeof(Privobex.BuildMaster.Web.Controls.Extensions.ActionEditorBase)
                .GetMethod("SetEditContext", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance)
                .Invoke(editor, new object[] { new Privobex.BuildMaster.Web.Controls.Extensions.Internal.ActionEditorContext(new Data.Tables.DeploymentPlanActionGroups_Extended { Deployable_Name = "WEB" }, null, null, null, null, applicationId, null) });

            Assert.Equal(deployableId, editor.Deployable);
        }
        private static int StoreProvider(object provider)
            => StoredProcs.Providers_CreateOrUpdateProvider(null, "U", null, "directory " + System.Guid.NewGuid().ToString("N"), null, Persistence.SerializeToPersistedObjectXml(provider), Domains.YN.No).Execute().Value;

        [Fact]
        public void DirectoryBrowserHandler_ListsTheProvidersUsersMatchingTheSearch()
        {
            var providerId = StoreProvider(new BuiltInUsersDirectoryProvider());

            var html = PageHost.Run(new DirectoryBrowser_Handler(), "POST", "/dirbrowse?providerId=" + providerId + "&displayMode=Users", new System.Collections.Specialized.NameValueCollection { ["txtSearchQuery"] = "ADM" });

            Assert.Contains("<div onclick=\"selectItem('U', 'Admin');\" id=\"Admin\" style=\"cursor: pointer;\"><img src=\"/Resources/Images/Icons/principal-U.gif\" />&nbsp;<b>Admin</b>", html);
            Assert.Equal(string.Empty, PageHost.Run(new DirectoryBrowser_Handler(), "POST", "/dirbrowse?providerId=" + providerId + "&displayMode=Users", new System.Collections.Specialized.NameValueCollection { ["txtSearchQuery"] = "nobody-" + providerId }));
        }

        [Fact]
        public void DirectoryBrowser_SearchUrlListsTheProvidersPrincipals()
        {
            var providerId = StoreProvider(new BuiltInUsersUserDirectoryProvider());
            var browser = new DirectoryBrowser { ID = "principals", DirectoryProviderId = providerId, AllowMultiple = true, DisplayMode = DirectoryBrowser.DisplayModes.UsersAndGroups };
            var html = PageHost.Get(new HostPage(browser));
            var url = Regex.Match(html, "inedobm_dirbrowse\\('([^?']+)\\?providerId=" + providerId + "',").Groups[1].Value;

            var found = PageHost.Run(null, "POST", url + "?providerId=" + providerId, new System.Collections.Specialized.NameValueCollection { ["displayMode"] = "UsersAndGroups", ["searchText"] = "adm" },
                ctx => DynamicHttpHandling.GetHttpHandler(new GetHandlerParams(ctx, null, null, null)));
            Assert.Contains("<td><input type=\"checkbox\" value=\"Admin\" /></td><td><img src=\"/Resources/Images/Icons/principal-U.svg\" alt=\"User\" /></td>", found);
        }
    }
}
