using System.IO;
using System.Text.RegularExpressions;
using Privobex.BuildMaster.Data;
using Privobex.BuildMaster.Extensibility.UserDirectories;
using Privobex.BuildMaster.Web.Controls;
using Privobex.BuildMaster.Web.Security;
using Privobex.Serialization;
using Privobex.Web;
using Privobex.Web.Handlers;
using Xunit;

namespace Privobex.BuildMaster.Web.Tests
{
    /// <summary>001's pickers and editors that came into the build last, on the schema's database.</summary>
    public class OlderControlsOnSchemaTests
    {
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
    }
}
