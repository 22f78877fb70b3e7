using System.IO.Compression;
using System.Text;
using Privobex.BuildMaster.Applications.ImportExport;
using Privobex.BuildMaster.Execution;
using Privobex.BuildMaster.Pipelines;
using Privobex.BuildMaster.Windows.ServiceApplication;
using Xunit;

namespace Privobex.BuildMaster.Data.Tests;

/// <summary>
/// An application package (upack.json, package/app.json, package/pipelines.json) imported by the
/// program's ImportApplicationExecution, as the service runs a general execution.
/// </summary>
public sealed class ApplicationImportTests
{
    [Fact]
    public async Task PackageIsImportedAsAnApplicationWithItsVariablesAndPipelines()
    {
        var name = "imp-" + Guid.NewGuid().ToString("N").Substring(0, 10);
        var package = WritePackage(name);

        await RunImportAsync(new ImportApplicationExecution { FileName = package });

        var app = DB.Applications_GetApplication(null, name);
        Assert.NotNull(app);
        Assert.Equal("imported", app.Application_Description);
        var variable = Assert.Single(DB.Variables_GetVariables().Where(v => v.Application_Id == app.Application_Id));
        Assert.Equal(("Region", "eu"), (variable.Variable_Name, Encoding.UTF8.GetString(variable.Variable_Value)));
        var pipeline = Pipeline.LoadFromRaft(app.Application_Id, "Release").Pipeline!;
        Assert.Equal(["Testing", "Production"], pipeline.Stages.Select(s => s.Name));
    }

    [Fact]
    public async Task ExistingApplicationIsNotOverwrittenButRestoredUnderANewName()
    {
        var name = "dup-" + Guid.NewGuid().ToString("N").Substring(0, 10);
        var package = WritePackage(name);
        await RunImportAsync(new ImportApplicationExecution { FileName = package });

        await RunImportAsync(new ImportApplicationExecution { FileName = package });
        Assert.Null(DB.Applications_GetApplication(null, name + "1"));

        await RunImportAsync(new ImportApplicationExecution { FileName = package, OverwriteBehavior = OverwriteBehavior.RenameRestored });
        Assert.NotNull(DB.Applications_GetApplication(null, name + "1"));
    }

    [Fact]
    public async Task AFailedMergeLeavesTheExistingApplicationAndItsPipelines()
    {
        var name = "mrg-" + Guid.NewGuid().ToString("N").Substring(0, 10);
        await RunImportAsync(new ImportApplicationExecution { FileName = WritePackage(name) });

        await RunImportAsync(new ImportApplicationExecution { FileName = WritePackage(name, pipelines: "[{\"Config\":"), OverwriteBehavior = OverwriteBehavior.Merge });

        var app = DB.Applications_GetApplication(null, name);
        Assert.NotNull(app);
        Assert.NotNull(Pipeline.LoadFromRaft(app.Application_Id, "Release").Pipeline);
    }

    [Fact]
    public async Task GlobalPipelinesOfThePackageAreRestoredGlobally()
    {
        var name = "glb-" + Guid.NewGuid().ToString("N").Substring(0, 10);
        var shared = "Shared-" + name;
        await RunImportAsync(new ImportApplicationExecution { FileName = WritePackage(name, globalPipelines: "[{\"Config\":" + new Pipeline { Name = shared, Stages = [new PipelineStage { Name = "Testing" }] }.ToJson() + "}]") });

        PipelineCache.InvalidateGlobals();
        Assert.Contains(shared, PipelineCache.GetGlobalPipelines().Select(p => p.Name));
    }

    private static async Task RunImportAsync(ImportApplicationExecution import)
    {
        var executionId = new DB.Context().Executions_CreateManualExecution("ImportApplication", null).Value;
        using var log = ScopedExecutionLog.Create(executionId, "Import");
        await import.ExecuteAsync(new GeneralExecutionContext(executionId, log, CancellationToken.None));
    }

    private static string WritePackage(string applicationName, string pipelines = null, string globalPipelines = null)
    {
        var path = Path.Combine(Path.GetTempPath(), applicationName + "-" + Guid.NewGuid().ToString("N").Substring(0, 6) + ".upack");
        using var zip = ZipFile.Open(path, ZipArchiveMode.Create);
        void Add(string entry, string text)
        {
            using var writer = new StreamWriter(zip.CreateEntry(entry).Open());
            writer.Write(text);
        }
        Add("upack.json", "{\"name\":\"" + applicationName + "\",\"version\":\"1.0.0\"}");
        Add("package/app.json", "{\"Description\":\"imported\",\"ReleaseNumberScheme\":\"MajorMinor\",\"Variables\":[{\"Name\":\"Region\",\"Type\":\"S\",\"Value\":\"eu\"}]}");
        Add("package/pipelines.json", pipelines ?? "[{\"Config\":" + new Pipeline { Name = "Release", Stages = [new PipelineStage { Name = "Testing" }, new PipelineStage { Name = "Production" }] }.ToJson() + "}]");
        if (globalPipelines != null)
            Add("package/global/pipelines.json", globalPipelines);
        return path;
    }
}
