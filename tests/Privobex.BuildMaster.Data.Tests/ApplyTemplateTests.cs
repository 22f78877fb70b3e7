using System.IO.Compression;
using System.Text;
using Privobex.BuildMaster.Applications.ImportExport;
using Privobex.BuildMaster.Execution;
using Privobex.BuildMaster.SetupTemplates;
using Privobex.BuildMaster.Windows.ServiceApplication;
using Privobex.Extensibility.RaftRepositories;
using Xunit;

namespace Privobex.BuildMaster.Data.Tests;

/// <summary>
/// A template package applied to an existing application by the program's ApplyTemplateExecution,
/// as the service runs the general execution the apply-template page queues.
/// </summary>
public sealed class ApplyTemplateTests
{
    [Fact]
    public async Task TemplateBringsConfigurationVariablesReleaseTemplateWebhookAndSetupTemplate()
    {
        var name = "tpl-" + Guid.NewGuid().ToString("N").Substring(0, 10);
        var appId = DB.Applications_CreateApplication(name);
        var package = WritePackage(name);

        var executionId = new DB.Context().Executions_CreateManualExecution("ApplyTemplate", null).Value;
        using (var log = ScopedExecutionLog.Create(executionId, "Apply"))
            await new ApplyTemplateExecution { ApplicationId = appId!.Value, FileName = package }.ExecuteAsync(new GeneralExecutionContext(executionId, log, CancellationToken.None));

        var app = DB.Applications_GetApplication(appId, null);
        Assert.Equal(name, app.Application_Name);
        Assert.Equal("tpl-pkg", Applications.ApplicationConfiguration.TryCreate(app)!.ImportedPackageName);
        var variable = Assert.Single(DB.Variables_GetVariables(), v => v.Application_Id == appId);
        Assert.Equal(("Region", "eu"), (variable.Variable_Name, Encoding.UTF8.GetString(variable.Variable_Value)));
        Assert.Single(DB.VariableValueRenderers_GetVariableValueRenderers(), r => r.Application_Id == appId && r.Render_Text == "<b>$Value</b>");
        using (var raft = await Factory.CreateApplicationRaftAsync(appId))
            Assert.Contains("\"Pipeline\":\"Release\"", (await raft.GetRaftItemAsync(RaftItemType.ReleaseTemplate, "Standard"))!.ReadAllText());
        Assert.Equal("From the package", SetupTemplate.TryCreateFromName("Privobex." + name)!.Title);
    }

    private static string WritePackage(string name)
    {
        var path = Path.Combine(Path.GetTempPath(), name + ".upack");
        using var zip = ZipFile.Open(path, ZipArchiveMode.Create);
        void Add(string entry, string text)
        {
            using var writer = new StreamWriter(zip.CreateEntry(entry).Open());
            writer.Write(text);
        }
        Add("upack.json", "{\"name\":\"tpl-pkg\",\"version\":\"1.0.0\"}");
        Add("package/app.json", "{\"AdvancedConfiguration\":{\"QuickSettingsTemplateName\":\"Privobex." + name + "\"},"
            + "\"Variables\":[{\"Name\":\"Region\",\"Type\":\"S\",\"Value\":\"eu\"}],"
            + "\"VariableValueRenderers\":[{\"VariableName\":\"$Region\",\"RenderExpression\":\"<b>$Value</b>\"}]}");
        Add("package/release-templates.json", "[{\"Name\":\"Standard\",\"Config\":\"{\\\"Name\\\":\\\"Standard\\\",\\\"Pipeline\\\":\\\"Release\\\"}\"}]");
        Add("package/webhooks.json", "[{\"Name\":\"on-push\",\"Active\":true,\"Plan\":\"Build\",\"CreateVariables\":true}]");
        Add("package/setup-template.json", new SetupTemplate { Title = "From the package" }.ToJson());
        return path;
    }
}
