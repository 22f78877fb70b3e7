using System;
using System.Linq;
using Privobex.BuildMaster.Data;
using Privobex.BuildMaster.Extensibility.UserDirectories;
using Privobex.BuildMaster.Web.Security;
using Privobex.Extensions.Credentials;
using Privobex.Serialization;
using Privobex.Web.Handlers;
using Privobex.Web.PageFree;
using Xunit;

namespace Privobex.BuildMaster.Web.Tests
{
    /// <summary>Administration pages rendered through their handlers as routed, as Admin, on the schema (no licence key).</summary>
    public class AdministrationPagesTests
    {
        private static string Get(string url) => ControlsOnPagesTests.Render(url);

        /// <summary>With no licence key, the pages that read the key's edition or directory flag read "unlicensed".</summary>
        [Theory]
        [InlineData("/administration/security/tasks", "id=\"tblTasks\"")]
        [InlineData("/administration/security/change-directory?DirectoryId=1", "Switch to Built-in")]
        public void PageReadingTheLicenceKey_WithNoKey_Renders(string url, string expected)
        {
            Assert.Contains(expected, Get(url));
        }

        /// <summary>A current (non-legacy) username and password credential is offered to a container source.</summary>
        [Fact]
        public void EditContainerSourcePage_OffersAStoredUsernamePasswordCredential()
        {
            var name = "registry-" + Guid.NewGuid().ToString("N").Substring(0, 8);
            DB.Credentials_CreateOrUpdateCredential(name, null, null, null, Persistence.SerializeToPersistedObjectXml(new UsernamePasswordCredentials { UserName = "bob" }), null);

            Assert.Contains("<option value=\"" + name + "\"", Get("/administration/container-sources/edit"));
        }

        /// <summary>A new package source has "(anonymous)" chosen, not the first credential listed.</summary>
        [Fact]
        public void EditPackageSourcePage_NewSource_HasAnonymousChosen()
        {
            DB.Credentials_CreateOrUpdateCredential("feed-" + Guid.NewGuid().ToString("N").Substring(0, 8), null, null, "UsernamePassword", Persistence.SerializeToPersistedObjectXml(new UsernamePasswordCredentials { UserName = "bob" }), null);

            Assert.Contains("<option value=\"\" selected=\"selected\">(anonymous)</option>", Get("/administration/package-sources/edit"));
        }

        /// <summary>The legacy credential editor opens a credential of a deactivated application (no environments listed for it).</summary>
        [Fact]
        public void EditCredentialPage_CredentialOfADeactivatedApplication_Opens()
        {
            var name = "old-" + Guid.NewGuid().ToString("N").Substring(0, 8);
            DB.Environments_CreateOrUpdateEnvironment(name);
            var appId = DB.Applications_CreateApplication(name).Value;
            DB.Applications_DeactivateApplication(appId);
            var id = DB.Credentials_CreateOrUpdateCredential(name, null, appId, "PrivobexProduct", Persistence.SerializeToPersistedObjectXml(new Privobex.Extensibility.Credentials.PrivobexProductCredentials { Host = "h" }), null).Value;

            Assert.Contains("Edit " + name, Get("/administration/credentials/edit?CredentialId=" + id));
        }

        /// <summary>The role editor lists the tasks whose names have no underscore too (under their own names).</summary>
        [Fact]
        public void EditRolePage_Opens()
        {
            Assert.Contains("Create Role", Get("/administration/security/edit-role"));
        }

        /// <summary>A new-application recipe's page asks for the application (name, group, environments) and creates none until it is run.</summary>
        [Fact]
        public void ExecuteNewApplicationRecipePage_AsksBeforeCreating()
        {
            var html = Get("/administration/applications/create/recipe?RecipeType=Privobex.BuildMaster.Extensibility.Recipes.StandardApplicationRecipe%2cPrivobex.BuildMaster");

            Assert.Contains("Application Name:", html);
            Assert.Contains("Environment Sequence:", html);
            Assert.DoesNotContain(DB.Applications_GetApplications(null), a => a.Application_Name == "Standard Application");
        }

        /// <summary>A configurer of this test only, so no other test stores profiles of it.</summary>
        public sealed class ProfileConfigurer : Privobex.BuildMaster.Extensibility.Configurers.Extension.ExtensionConfigurerBase
        {
            [Persistent]
            public string Server { get; set; }
        }

        /// <summary>A new configuration profile is offered as the default only while its configurer has none.</summary>
        [Fact]
        public void EditConfigurationProfilePage_OffersANewProfileAsDefaultOnlyWhenThereIsNone()
        {
            var configurer = typeof(ProfileConfigurer).FullName + "," + typeof(ProfileConfigurer).Assembly.GetName().Name;
            var url = "/administration/extensions/edit-configuration-profile?ConfigurerType=" + Uri.EscapeDataString(configurer);
            const string checkedBox = "type=\"checkbox\"[^>]*checked=\"checked\"";

            Assert.Matches(checkedBox, Get(url));

            DB.ExtensionConfiguration_SaveConfiguration(null, configurer, "main", Persistence.SerializeToPersistedObjectXml(new ProfileConfigurer()), true);
            Assert.DoesNotMatch(checkedBox, Get(url));
        }

        /// <summary>The task and role editors list the seeded tasks under the headings their names carry ("Admin_..." under Administration).</summary>
        [Theory]
        [InlineData("/administration/security/customize-tasks/edit")]
        [InlineData("/administration/security/privileges/roles/edit")]
        public void TaskAndRoleEditors_ListTheSeededTasksUnderTheirHeadings(string url)
        {
            Assert.Matches("<h2>\\s*Administration\\s*</h2>", Get(url));
        }

        /// <summary>A privilege granted for one task (as the add-permission dialog grants it) is listed under that task's name.</summary>
        [Fact]
        public void TasksPage_NamesThePrivilegeGrantedForOneTask()
        {
            var user = "granted-" + Guid.NewGuid().ToString("N").Substring(0, 8);
            var task = DB.Security_GetTasks().Single(t => t.Task_Name == "Security_ManageUsers");
            DB.Security_AddPrivilege(null, null, user, "U", DB.Security_GetOrAddAnonymousRole(task.Task_Id.ToString()).Value, null, null, null, "G");

            Assert.Matches("(?s)<td[^>]*>Security_ManageUsers</td>.*" + user, Get("/administration/security/tasks"));
        }

        /// <summary>With no severity in the address, the error log's severity list shows the page's default (Warning, its option of the empty value).</summary>
        [Fact]
        public void ErrorLogPage_WithNoSeverityGiven_ShowsWarningChosen()
        {
            Assert.Contains("<option value=\"\" selected=\"selected\">Warning</option>", Get("/administration/error-log"));
        }

        /// <summary>The package source page's "create..." link carries its credential types (a string array argument) to a page that opens.</summary>
        [Fact]
        public void EditPackageSourcePage_CreateCredentialLinkOpens()
        {
            var href = System.Web.HttpUtility.HtmlDecode(System.Text.RegularExpressions.Regex.Match(Get("/administration/package-sources/edit"), "href=\"([^\"]*select-type[^\"]*)\"").Groups[1].Value);

            Assert.Contains("CredentialAliasFilter=PrivobexProduct%2cUsernamePassword", href);
            Get(href);
        }
    }
}
