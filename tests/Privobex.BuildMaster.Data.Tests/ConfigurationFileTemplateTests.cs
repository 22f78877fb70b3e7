using System.IO;
using System.Text;
using Privobex.Data;
using Xunit;

namespace Privobex.BuildMaster.Data.Tests;

/// <summary>
/// The oldest configuration file deployment: an instance of key=value entries fills its template instance's
/// %NAME% variables, with the template as of the release or the latest one.
/// </summary>
public sealed class ConfigurationFileTemplateTests
{
    private static string Version(string instance, string text)
        => $"<Version Instance_Name=\"{instance}\" File_Bytes=\"{Convert.ToBase64String(Encoding.UTF8.GetBytes(text))}\"/>";

    [Fact]
    public void InstanceFillsTheTemplateOfItsReleaseOrTheLatest()
    {
        var appId = DB.Applications_CreateApplication("tpl-" + Guid.NewGuid().ToString("N").Substring(0, 10));
        DB.Releases_CreateOrUpdateRelease(appId, "1.0", null, null);
        var fileId = DB.ConfigurationFiles_CreateConfigurationFile(appId, "web.config", "web", null);
        DB.ConfigurationFiles_CreateConfigurationFileInstance(fileId, "Template", null, YNIndicator.Yes, null, null, null);
        DB.ConfigurationFiles_CreateConfigurationFileInstance(fileId, "Prod", null, YNIndicator.No, "Template", null, null);
        DB.ConfigurationFiles_CreateConfigurationFileVersions(fileId,
            "<ConfigFiles>" + Version("Template", "conn=%Conn%; 50% of %Missing%") + Version("Prod", "Conn=Server=db;x\n\nOther") + "</ConfigFiles>", "1.0");
        DB.ConfigurationFiles_CreateConfigurationFileVersions(fileId, "<ConfigFiles>" + Version("Template", "v2 %CONN%") + "</ConfigFiles>", null);

        var prod = StoredProcs.ConfigurationFiles_GetConfigurationFileVersion(fileId, "Prod", null, "1.0").Execute().Single();
        string render(bool forceMostRecentTemplate) => Encoding.Default.GetString(Util.ConfigurationFiles.GetConfigurationFileContents(prod, "1.0", 1, forceMostRecentTemplate));

        Assert.Equal("conn=Server=db;x; 50% of %Missing%", render(false));
        Assert.Equal("v2 Server=db;x", render(true));
    }

    /// <summary>The deployer (as the deploy page and operation run it) writes the key/value template filled from the instance.</summary>
    [Fact]
    public async Task DeployerFillsTheKeyValueTemplateFromTheInstance()
    {
        var appId = DB.Applications_CreateApplication("tpl-" + Guid.NewGuid().ToString("N").Substring(0, 10));
        var fileId = DB.ConfigurationFiles_CreateConfigurationFile(appId, "settings.ini", "settings", null);
        DB.ConfigurationFiles_CreateConfigurationFileInstance(fileId, "Template", null, YNIndicator.Yes, null, Domains.ConfigurationFileTransformTypeCodes.KeyValuePair, null);
        DB.ConfigurationFiles_CreateConfigurationFileInstance(fileId, "Integration", null, YNIndicator.No, "Template", null, null);
        DB.ConfigurationFiles_CreateConfigurationFileVersions(fileId, "<ConfigFiles>" + Version("Template", "db.host=%DB_HOST%") + Version("Integration", "DB_HOST=int-db") + "</ConfigFiles>", null);
        var version = StoredProcs.ConfigurationFiles_GetConfigurationFileVersion(fileId, "Integration").Execute().Single();
        var context = new ConfigurationFiles.ManualConfigurationFileDeploymentContext(version, 0);
        var text = new StringWriter();

        Assert.True(await new ConfigurationFiles.ConfigurationFileDeployer(new() { ConfigurationFileId = fileId, InstanceName = "Integration" }).WriteAsync(context, context, text));
        Assert.Equal("db.host=int-db", text.ToString());
    }
    /// <summary>An XSLT template's output, written as UTF-8, declares UTF-8, so an XML reader takes the written bytes.</summary>
    [Fact]
    public async Task DeployerDeclaresTheXsltOutputInTheEncodingItIsWrittenIn()
    {
        var appId = DB.Applications_CreateApplication("xslt-" + Guid.NewGuid().ToString("N").Substring(0, 10));
        var fileId = DB.ConfigurationFiles_CreateConfigurationFile(appId, "web.config", "web", null);
        DB.ConfigurationFiles_CreateConfigurationFileInstance(fileId, "Template", null, YNIndicator.Yes, null, Domains.ConfigurationFileTransformTypeCodes.XSLT, null);
        DB.ConfigurationFiles_CreateConfigurationFileInstance(fileId, "Prod", null, YNIndicator.No, "Template", null, null);
        DB.ConfigurationFiles_CreateConfigurationFileVersions(fileId, "<ConfigFiles>" + Version("Template", "<a/>")
            + Version("Prod", "<xsl:stylesheet version=\"1.0\" xmlns:xsl=\"http://www.w3.org/1999/XSL/Transform\"><xsl:template match=\"a\"><b/></xsl:template></xsl:stylesheet>") + "</ConfigFiles>", null);
        var version = StoredProcs.ConfigurationFiles_GetConfigurationFileVersion(fileId, "Prod").Execute().Single();
        var context = new ConfigurationFiles.ManualConfigurationFileDeploymentContext(version, 0);
        var text = new StringWriter();

        Assert.True(await new ConfigurationFiles.ConfigurationFileDeployer(new() { ConfigurationFileId = fileId, InstanceName = "Prod" }).WriteAsync(context, context, text));
        var document = new System.Xml.XmlDocument();
        document.Load(new MemoryStream(PrivobexLib.UTF8Encoding.GetBytes(text.ToString())));
        Assert.Equal("b", document.DocumentElement.Name);
    }
}
