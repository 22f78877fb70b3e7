using System.IO.Compression;
using Privobex.BuildMaster;
using Privobex.BuildMaster.Artifacts;
using Privobex.BuildMaster.Data;
using Privobex.BuildMaster.Data.TableTypes;
using Privobex.BuildMaster.DataModels;
using Privobex.BuildMaster.Execution;
using Privobex.BuildMaster.Extensibility;
using Privobex.BuildMaster.Extensibility.Agents.Local;
using Privobex.BuildMaster.Extensibility.ListVariableSources;
using Privobex.BuildMaster.Extensibility.Operations.Mocks;
using Privobex.BuildMaster.Extensibility.Operations.OtterScript;
using Privobex.BuildMaster.Extensibility.VariableFunctions;
using Privobex.BuildMaster.Pipelines;
using Privobex.BuildMaster.Rafts;
using Privobex.BuildMaster.Windows.ServiceApplication;
using Privobex.Data;
using Privobex.ExecutionEngine.Executer;
using Privobex.ExecutionEngine.Parser;
using Privobex.Extensibility.Operations;
using Privobex.Extensibility.RaftRepositories;
using Privobex.Extensibility.VariableTemplates;
using Privobex.Serialization;
using Xunit;

namespace BuildMasterExtensions.Tests;

/// <summary>
/// Starts the extensions as the program does (SetEnvironmentConfiguration, then WaitForInitialization):
/// the built-in extensions assembly (014) and the extensions folder, which holds the example extension
/// (017) packaged as a .upack.
/// </summary>
public sealed class ExtensionsFixture
{
    public const string ExampleName = "Privobex.BuildMasterExtensions.Tutorials";

    public ExtensionsFixture()
    {
        var root = Path.Combine(Path.GetTempPath(), "bm-extensions-" + Guid.NewGuid().ToString("N"));
        var extensionsPath = Path.Combine(root, "Extensions");
        Directory.CreateDirectory(extensionsPath);
        using (var package = ZipFile.Open(Path.Combine(extensionsPath, ExampleName + ".upack"), ZipArchiveMode.Create))
        {
            package.CreateEntryFromFile(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "example", ExampleName + ".dll"), "package/" + ExampleName + ".dll");
            using var manifest = new StreamWriter(package.CreateEntry("upack.json").Open());
            manifest.Write("{\"name\":\"" + ExampleName + "\",\"version\":\"1.0.0\"}");
        }

        ExtensionsManager.SetEnvironmentConfiguration(extensionsPath, Path.Combine(root, "ExtTemp"), AppDomain.CurrentDomain.BaseDirectory);
        ExtensionsManager.WaitForInitialization();
    }
}

public sealed class ExtensionsTests : IClassFixture<ExtensionsFixture>
{
    [Fact]
    public void BuiltInAndExampleExtensionsAreListedAfterLoad()
    {
        var extensions = ExtensionsManager.GetExtensions().ToList();

        var builtIn = Assert.Single(extensions, e => e.Name == "BuildMasterExtensions");
        Assert.Contains(builtIn.AllComponents, c => c.ComponentType == typeof(OSExecOperation) && c.ComponentBaseType == typeof(Operation));
        var example = Assert.Single(extensions, e => e.Name == ExtensionsFixture.ExampleName);
        Assert.True(example.LoadResult.Loaded);
        Assert.Equal(ExtensionsFixture.ExampleName, example.Assembly.GetName().Name);
    }

    [Fact]
    public void OperationsAndFunctionsAreFoundByScriptName()
    {
        Assert.Equal(typeof(OSExecOperation), ExtensionsManager.TryGetOperation(null, "osexec"));
        Assert.Equal(typeof(OSExecOperation), ExtensionsManager.TryGetOperation("BuildMasterExtensions", "OSExec"));
        // A mock operation answers only to its namespace.
        Assert.Equal(typeof(MockStartServiceOperation), ExtensionsManager.TryGetOperation("Mocks", "Start-Service"));
        Assert.Null(ExtensionsManager.TryGetOperation(null, "Start-Service"));
        Assert.Equal(typeof(PipelineNameVariableFunction), ExtensionsManager.TryGetVariableFunction("WorkflowName"));
        // The sample plans of a new application wait with the core extension's Sleep.
        Assert.NotNull(ExtensionsManager.TryGetOperation(null, "Sleep"));
    }

    [Fact]
    public async Task PlanRunsAnOperationFoundByItsScriptName()
    {
        var (status, log, _) = await RunPlanAsync("Mocks::Start-Service MyService;");

        Assert.Equal(ExecutionStatus.Normal, status);
        Assert.Contains(log, m => m.Contains("mocks starting a Windows service named MyService"));
    }

    [Fact]
    public async Task UnknownOperationIsReported()
    {
        var (status, log, _) = await RunPlanAsync("No-Such-Operation;\nMocks::Start-Service never;");

        Assert.Equal(ExecutionStatus.Error, status);
        Assert.Equal(["Unknown operation \"No-Such-Operation\"."], log);
    }

    [Fact]
    public async Task VariableFunctionIsEvaluatedInAPlan()
    {
        var name = "env-" + Guid.NewGuid().ToString("N").Substring(0, 10);
        var id = DB.Environments_CreateOrUpdateEnvironment(Environment_Name: name);

        var (status, log, _) = await RunPlanAsync("Log-Information \"in $EnvironmentName()\";", id);

        Assert.Equal(["in " + name], log);
        Assert.Equal(ExecutionStatus.Normal, status);
    }

    [Fact]
    public async Task CreateArtifactZipsAFolderOnTheLocalAgentIntoTheBuildsArtifact()
    {
        var root = Path.Combine(Path.GetTempPath(), "bm-artifact-" + Guid.NewGuid().ToString("N"));
        Directory.CreateDirectory(Path.Combine(root, "src", "bin"));
        File.WriteAllText(Path.Combine(root, "src", "bin", "app.txt"), "built");
        BuildMasterConfig.Artifacts.BasePath = Path.Combine(root, "artifacts");
        var server = "local-" + Guid.NewGuid().ToString("N").Substring(0, 10);
        DB.Servers_CreateOrUpdateServer(server, Persistence.SerializeToPersistedObjectXml(new LocalAgent()), YNIndicator.Yes);

        var (status, _, buildId) = await RunPlanAsync($"for server {server}\n{{\n    Create-Artifact App (From: {Path.Combine(root, "src")});\n}}");

        Assert.Equal(ExecutionStatus.Normal, status);
        using var zip = await Artifact.GetArtifact(buildId, "App").OpenZipAsync();
        using var reader = new StreamReader(zip.GetEntry("bin/app.txt").Open());
        Assert.Equal("built", reader.ReadToEnd());
    }

    [Fact]
    public async Task DeployArtifactThatKeepsTheTargetReplacesADirectoryWhereTheArtifactHasAFile()
    {
        var root = Path.Combine(Path.GetTempPath(), "bm-deploy-" + Guid.NewGuid().ToString("N"));
        Directory.CreateDirectory(Path.Combine(root, "src"));
        File.WriteAllText(Path.Combine(root, "src", "app.txt"), "built");
        Directory.CreateDirectory(Path.Combine(root, "target", "app.txt"));
        File.WriteAllText(Path.Combine(root, "target", "keep.txt"), "kept");
        BuildMasterConfig.Artifacts.BasePath = Path.Combine(root, "artifacts");
        var server = "local-" + Guid.NewGuid().ToString("N").Substring(0, 10);
        DB.Servers_CreateOrUpdateServer(server, Persistence.SerializeToPersistedObjectXml(new LocalAgent()), YNIndicator.Yes);

        var (status, log, _) = await RunPlanAsync($"for server {server}\n{{\n    Create-Artifact App (From: {Path.Combine(root, "src")});\n    Deploy-Artifact App (To: {Path.Combine(root, "target")}, DoNotClearTarget: true, OptimizedFileTransfer: true);\n}}");

        Assert.True(status == ExecutionStatus.Normal, string.Join("\n", log));
        Assert.Equal("built", File.ReadAllText(Path.Combine(root, "target", "app.txt")));
        Assert.Equal("kept", File.ReadAllText(Path.Combine(root, "target", "keep.txt")));
    }

    [Fact]
    public async Task DeployConfigFileWritesTheInstanceWithItsVariablesReplacedOnTheLocalAgent()
    {
        var root = Path.Combine(Path.GetTempPath(), "bm-config-" + Guid.NewGuid().ToString("N"));
        var appId = DB.Applications_CreateApplication("cfg-" + Guid.NewGuid().ToString("N").Substring(0, 12)).Value;
        DB.Variables_CreateOrUpdateVariable("DbHost", "S", PrivobexLib.UTF8Encoding.GetBytes("db.test"), Application_Id: appId);
        var fileId = DB.ConfigurationFiles_CreateConfigurationFile(appId, "app.config", "app", null, null, Domains.ConfigurationFileVariableReplacementCodes.Simple);
        DB.ConfigurationFiles_CreateConfigurationFileInstance(fileId, "Testing", null, YNIndicator.No, null, null, null);
        DB.ConfigurationFiles_CreateConfigurationFileVersions(fileId, "<ConfigFiles><Version Instance_Name=\"Testing\" File_Bytes=\"" + Convert.ToBase64String(PrivobexLib.UTF8Encoding.GetBytes("host=$DbHost")) + "\"/></ConfigFiles>", null);
        var server = "local-" + Guid.NewGuid().ToString("N").Substring(0, 10);
        DB.Servers_CreateOrUpdateServer(server, Persistence.SerializeToPersistedObjectXml(new LocalAgent()), YNIndicator.Yes);

        var (status, _, _) = await RunPlanAsync($"for server {server}\n{{\n    Deploy-ConfigFile (ConfigFileName: app, Instance: Testing, To: {root});\n}}", applicationId: appId);

        Assert.Equal(ExecutionStatus.Normal, status);
        Assert.Equal("host=db.test", File.ReadAllText(Path.Combine(root, "app.config")));
        Assert.Single(DB.ConfigurationFiles_GetConfigurationFileDeployments(appId, fileId, "Testing", null, 10));
    }

    [Fact]
    public async Task ExportedApplicationIsImportedBackWithItsVariablesPipelinesReleasesConfigurationFilesAndHistory()
    {
        var (name, appId) = NewApplicationWithPipeline();
        DB.Variables_CreateOrUpdateVariable("Greeting", "S", PrivobexLib.UTF8Encoding.GetBytes("hello"), Application_Id: appId);
        DB.Releases_CreateOrUpdateRelease(appId, "1.0", "Release", null);
        var fileId = DB.ConfigurationFiles_CreateConfigurationFile(appId, "app.config", "app", null, null, null);
        DB.ConfigurationFiles_CreateConfigurationFileInstance(fileId, "Testing", null, YNIndicator.No, null, null, null);
        DB.ConfigurationFiles_CreateConfigurationFileVersions(fileId, "<ConfigFiles><Version Instance_Name=\"Testing\" File_Bytes=\"" + Convert.ToBase64String(PrivobexLib.UTF8Encoding.GetBytes("host=db")) + "\"/></ConfigFiles>", null);
        var buildId = DB.Builds_CreateBuild<DeploymentVariableEntry>(appId, DB.Releases_GetReleaseSlim(appId, "1.0").Release_Id, null, [], null, null, null);
        var deployId = DB.Builds_InitiateBuildExecution(DB.Builds_PromoteBuild(buildId, null, YNIndicator.Yes, "Production"), "Deploy", null, null, null, null).Value;
        using (var deployLog = ScopedExecutionLog.Create(deployId, "Deploy"))
            Privobex.Diagnostics.LogSink.LogInformation(deployLog, "deployed");
        DB.Builds_CreateBuild<DeploymentVariableEntry>(appId, DB.Releases_GetReleaseSlim(appId, "1.0").Release_Id, null, [], null, null, null);
        var directory = Path.Combine(Path.GetTempPath(), "bm-export-" + Guid.NewGuid().ToString("N"));
        var executionId = DB.Executions_CreateManualExecution("Export", null).Value;

        using (var log = ScopedExecutionLog.Create(executionId, "Export"))
        {
            var context = new GeneralExecutionContext(executionId, log, CancellationToken.None);
            await new Privobex.BuildMaster.Applications.ImportExport.ExportApplicationExecution { ApplicationIds = [appId], OutputDirectory = directory, PackageVersion = "1.0.0", IncludeHistory = true }.ExecuteAsync(context);
            await new Privobex.BuildMaster.Applications.ImportExport.ImportApplicationExecution { FileName = Path.Combine(directory, name + "-1.0.0.upack"), ApplicationName = name + "-copy", ImportHistory = true }.ExecuteAsync(context);
        }

        var copy = DB.Applications_GetApplication(null, name + "-copy");
        var variable = Assert.Single(DB.Variables_GetVariablesForScope(Application_Id: copy.Application_Id), v => v.Application_Id == copy.Application_Id);
        Assert.Equal(("Greeting", "hello"), (variable.Variable_Name, PrivobexLib.UTF8Encoding.GetString(variable.Variable_Value)));
        Assert.Equal("Production", Assert.Single(PipelineCache.GetApplicationPipelines(copy.Application_Id)).Pipeline.Stages.Single().Name);
        Assert.Equal("1.0", Assert.Single(DB.Releases_GetReleasesSlim(copy.Application_Id)).Release_Number);
        var version = Assert.Single(DB.ConfigurationFiles_GetConfigurationFileVersions(DB.ConfigurationFiles_GetConfigurationFiles(copy.Application_Id).ConfigurationFiles_Extended.Single().ConfigurationFile_Id));
        Assert.Equal(("Testing", "host=db"), (version.Instance_Name, PrivobexLib.UTF8Encoding.GetString(version.File_Bytes)));
        var execution = Assert.Single(DB.Builds_GetBuildExecutions(copy.Application_Id, "1.0", null, null));
        Assert.Contains(DB.Executions_GetLogEntries(execution.Execution_Id, null, null, YNIndicator.No), e => PrivobexLib.UTF8Encoding.GetString(e.LogEntry_Text) == "deployed");
        Assert.Equal(["2", "1"], DB.Builds_GetBuilds(copy.Application_Id).Select(b => b.Build_Number));
    }

    [Fact]
    public async Task ClonedApplicationHasThePlansOfTheApplication()
    {
        var (name, appId) = NewApplicationWithPipeline();
        RaftItems.WriteItem(RaftItemType.Plan, appId, "Deploy", "Log-Information cloned;");
        var executionId = DB.Executions_CreateManualExecution("Clone", null).Value;

        using (var log = ScopedExecutionLog.Create(executionId, "Clone"))
            await new Privobex.BuildMaster.Extensibility.ManualExecutions.CloneApplicationExecution { ApplicationId = appId, NewApplicationName = name + "-clone" }.ExecuteAsync(new GeneralExecutionContext(executionId, log, CancellationToken.None));

        var clone = DB.Applications_GetApplication(null, name + "-clone");
        Assert.Equal("Log-Information cloned;", RaftItems.GetItem(RaftItemType.Plan, clone.Application_Id, "Deploy").Item.ReadAllText());
    }

    [Fact]
    public async Task ImportedRoleHoldsAUsersPermissionEverywhereAndItsPermissionInOneEnvironment()
    {
        var name = "priv-" + Guid.NewGuid().ToString("N").Substring(0, 10);
        DB.Environments_CreateOrUpdateEnvironment(Environment_Name: name);
        var json = "{\"tasks\":[{\"name\":\"" + name + "\",\"attributes\":[\"ViewApplication\"],\"permissions\":["
            + "{\"principalName\":\"" + name + "\",\"isUser\":true},"
            + "{\"principalName\":\"" + name + "\",\"isUser\":true,\"environmentName\":\"" + name + "\"}]}]}";
        var executionId = DB.Executions_CreateManualExecution("Import Privileges", null).Value;

        using (var log = ScopedExecutionLog.Create(executionId, "Import Privileges"))
            await new Privobex.BuildMaster.Extensibility.ManualExecutions.Security.ImportPrivilegesExecution { PrivilegesJson = PrivobexLib.UTF8Encoding.GetBytes(json) }.ExecuteAsync(new GeneralExecutionContext(executionId, log, CancellationToken.None));

        Assert.Equal([null, name], DB.Security_GetPrivileges().Where(p => p.Principal_Name == name).Select(p => p.Environment_Name).OrderBy(n => n));
    }

    [Fact]
    public async Task TemplateExportedFromAnApplicationBringsItsReleaseTemplateWhenApplied()
    {
        var (name, appId) = NewApplicationWithPipeline();
        RaftItems.WriteItem(RaftItemType.ReleaseTemplate, appId, "Standard", "{\"Name\":\"Standard\",\"Pipeline\":\"Release\"}");
        var targetId = DB.Applications_CreateApplication(name + "-target").Value;
        var directory = Path.Combine(Path.GetTempPath(), "bm-template-" + Guid.NewGuid().ToString("N"));
        var executionId = DB.Executions_CreateManualExecution("Export", null).Value;

        using (var log = ScopedExecutionLog.Create(executionId, "Export"))
        {
            var context = new GeneralExecutionContext(executionId, log, CancellationToken.None);
            await new Privobex.BuildMaster.Applications.ImportExport.ExportApplicationExecution { ApplicationIds = [appId], OutputDirectory = directory, PackageVersion = "1.5.0", ExportAsTemplate = true }.ExecuteAsync(context);
            await new Privobex.BuildMaster.Applications.ImportExport.ApplyTemplateExecution { ApplicationId = targetId, FileName = Path.Combine(directory, name + "-1.5.0.upack") }.ExecuteAsync(context);
        }

        Assert.Contains("\"Pipeline\":\"Release\"", RaftItems.GetItem(RaftItemType.ReleaseTemplate, targetId, "Standard").Item.ReadAllText());
    }

    [Fact]
    public async Task BackupToAPackageSourceUploadsThePackageToItsFeed()
    {
        BuildMasterSdkConfig.Initialize(); // as the service's start does
        var (name, appId) = NewApplicationWithPipeline();
        var url = FreeLocalUrl() + "upack/backups/";
        using var feed = new System.Net.HttpListener { Prefixes = { url } };
        feed.Start();
        var upload = Task.Run(async () =>
        {
            var request = await feed.GetContextAsync();
            var body = new MemoryStream();
            await request.Request.InputStream.CopyToAsync(body);
            request.Response.StatusCode = 201;
            request.Response.Close();
            return (request.Request.HttpMethod, request.Request.Url.AbsolutePath, body);
        });
        var sourceId = DB.SecureResources_CreateOrUpdateSecureResource("backups-" + name, null, null, "G", Persistence.SerializeToPersistedObjectXml(new Privobex.Extensions.SecureResources.UniversalPackageSource { ApiEndpointUrl = url }), null).Value;
        var executionId = DB.Executions_CreateManualExecution("Backup", null).Value;

        using (var log = ScopedExecutionLog.Create(executionId, "Backup"))
            await new Privobex.BuildMaster.Applications.ImportExport.ExportApplicationExecution { ApplicationIds = [appId], PackageVersion = "1.0.0", PackageSourceId = sourceId }.ExecuteAsync(new GeneralExecutionContext(executionId, log, CancellationToken.None));

        var (method, path, package) = await upload;
        Assert.Equal(("PUT", "/upack/backups/upload"), (method, path));
        using var zip = new ZipArchive(package);
        Assert.NotNull(zip.GetEntry("package/pipelines.json"));
    }

    [Fact]
    public async Task InvokeOperationRunsTheOperationItNamesWithItsArguments()
    {
        var (status, log, _) = await RunPlanAsync("Invoke-Operation (Name: \"Mocks::Start-Service\", Arguments: %(Name: MyService));");

        Assert.Equal(ExecutionStatus.Normal, status);
        Assert.Contains(log, m => m.Contains("mocks starting a Windows service named MyService"));
    }

    [Fact]
    public void OperationArgumentsAreSetOnArrayNullableAndEnumProperties()
    {
        var context = new Privobex.ExecutionEngine.Variables.EmptyVariableEvaluationContext();
        var manual = new Privobex.BuildMaster.Extensibility.Operations.General.ManualOperation();
        var config = new Privobex.BuildMaster.Extensibility.Operations.Configuration.DeployConfigurationFileOperation();
        var scan = new Privobex.BuildMaster.Extensibility.Operations.ProGet.PublishDependenciesOperation();

        Privobex.BuildMaster.PlanExecuter.ScriptPropertyMapper.SetProperties(manual, new("Perform-ManualOperation", new Dictionary<string, string> { ["AssignedTo"] = "Admin", ["CC"] = "@(a@example.com, b@example.com)" }), context);
        Privobex.BuildMaster.PlanExecuter.ScriptPropertyMapper.SetProperties(config, new("Deploy-ConfigFile", new Dictionary<string, string> { ["Instance"] = "Testing", ["VersionNumber"] = "" }), context);
        Privobex.BuildMaster.PlanExecuter.ScriptPropertyMapper.SetProperties(scan, new("ProGet::Scan", new Dictionary<string, string> { ["ScanType"] = "npm" }), context);

        Assert.Equal(new[] { "a@example.com", "b@example.com" }, manual.AdditionalCCEmailAddresses);
        Assert.Null(config.VersionNumber);
        Assert.Equal(Privobex.DependencyScan.DependencyScannerType.Npm, scan.ScanType);
    }

    [Fact]
    public async Task InvokeOtterScriptRunsItsTextAsANestedExecution()
    {
        var (status, log, _) = await RunPlanAsync("Invoke-OtterScript (Text: \"Log-Information `\"nested-`$Where`\";\", AdditionalVariables: %(Where: inside));");

        Assert.Equal(ExecutionStatus.Normal, status);
        Assert.Contains(log, m => m.Contains("nested-inside"));
    }

    [Fact]
    public async Task PullRequestIdIsReadFromTheBuildsConfiguration()
    {
        var config = Persistence.SerializeToPersistedObjectXml(new BuildConfiguration { GitLastPullReqId = "42" });

        var (_, log, _) = await RunPlanAsync("Log-Information \"pr $PullRequestId()\";", buildConfigurationXml: config);

        Assert.Equal(["pr 42"], log);
    }

    [Fact]
    public async Task AcquireServerTakesAServerOfTheRoleAndReleaseServerGivesItBack()
    {
        var name = "pool-" + Guid.NewGuid().ToString("N").Substring(0, 10);
        var serverId = DB.Servers_CreateOrUpdateServer(name, Persistence.SerializeToPersistedObjectXml(new LocalAgent()), YNIndicator.Yes);
        DB.ServerRoles_CreateOrUpdateServerRole(name, serverId.ToString());

        var (status, log, _) = await RunPlanAsync($"Acquire-Server (Role: {name}, ServerName => $Server);\nLog-Information \"acquired $Server\";\nRelease-Server (Role: {name}, Server: $Server);");

        Assert.Equal(ExecutionStatus.Normal, status);
        Assert.Contains("acquired " + name, log);
    }

    [Fact]
    public async Task ReleaseNumbersAreIncrementedAndListedByFunctions()
    {
        var (name, appId) = NewApplicationWithPipeline();
        API.Releases.CreateRelease(appId, "Release", "1.9");
        API.Releases.CreateRelease(appId, "Release", "1.10");

        var (_, log, _) = await RunPlanAsync($"Log-Information \"next $IncrementReleaseNumber(1.9, MajorMinor)\";\nforeach $Number in @ReleasesInApplication({name}, active)\n{{\n    Log-Information \"release $Number\";\n}}");

        Assert.Equal(["next 1.10", "release 1.10", "release 1.9"], log.OrderBy(m => m));
    }

    [Fact]
    public async Task CreateReleaseCreatesTheReleaseWithTheApplicationsPipeline()
    {
        var (name, appId) = NewApplicationWithPipeline();

        var (status, _, _) = await RunPlanAsync($"Create-Release (Application: {name}, ReleaseNumber: 3.0, Pipeline: Release);");

        Assert.Equal(ExecutionStatus.Normal, status);
        Assert.Equal("Release", DB.Releases_GetReleaseSlim(appId, "3.0").Pipeline_Name);
    }

    [Fact]
    public async Task BuildsInReleaseListsTheReleasesBuilds()
    {
        var (name, appId) = NewApplicationWithPipeline();
        API.Releases.CreateRelease(appId, "Release", "1.0");
        var releaseId = DB.Releases_GetReleaseSlim(appId, "1.0").Release_Id;
        DB.Builds_CreateBuild<DeploymentVariableEntry>(appId, releaseId, "7", [], "Release", null, null);
        DB.Builds_CreateBuild<DeploymentVariableEntry>(appId, releaseId, "8", [], "Release", null, null);

        var (_, log, _) = await RunPlanAsync($"foreach $Build in @BuildsInRelease(1.0, {name})\n{{\n    Log-Information \"build $Build\";\n}}");

        Assert.Equal(["build 7", "build 8"], log.OrderBy(m => m));
    }

    [Fact]
    public async Task PackageHashIsTheHexOfTheBuildsPackageHash()
    {
        var (_, log, _) = await RunPlanAsync("Log-Information \"hash $PackageHash(lib)\";",
            prepareBuild: buildId => DB.Packages_CreatePackage("lib", "feed", "1.0", buildId, InitialMetadata_SHA1_Bytes: [0x0a, 0xbc, 0xff]));

        Assert.Equal(["hash 0ABCFF"], log);
    }

    [Fact]
    public async Task SetReleaseVariableStoresTheVariableOnTheRelease()
    {
        var (_, appId) = NewApplicationWithPipeline();
        API.Releases.CreateRelease(appId, "Release", "1.0");

        var (status, _, _) = await RunPlanAsync("Set-ReleaseVariable (Variable: Owner, Value: ops, Release: 1.0);", applicationId: appId);

        Assert.Equal(ExecutionStatus.Normal, status);
        var variable = Assert.Single(new ReleaseModel(DB.Releases_GetReleaseSlim(appId, "1.0")).Variables);
        Assert.Equal("Owner", variable.Variable_Name);
    }

    /// <summary>
    /// A release note given neither Application nor Release (their defaults are the running ones), whose note is
    /// several unquoted words (the rest of the statement).
    /// </summary>
    [Fact]
    public async Task ReleaseNoteOfSeveralUnquotedWordsIsWrittenForTheRunningApplicationAndRelease()
    {
        var (_, appId) = NewApplicationWithPipeline();
        API.Releases.CreateRelease(appId, "Release", "2.0");
        var releaseId = DB.Releases_GetReleaseSlim(appId, "2.0").Release_Id;

        var (status, _, _) = await RunPlanAsync("Create-ReleaseNote Build $ReleaseNumber deployed to ProGet.;", applicationId: appId, releaseId: releaseId);

        Assert.Equal(ExecutionStatus.Normal, status);
        Assert.Equal("Build 2.0 deployed to ProGet.", Assert.Single(DB.Releases_GetReleaseNotes(releaseId)).Notes_Text);
    }

    [Fact]
    public async Task EnsureReleaseCreatesAMissingReleaseWithItsName()
    {
        var (name, appId) = NewApplicationWithPipeline();

        var (status, _, _) = await RunPlanAsync($"Ensure-Release (Application: {name}, ReleaseNumber: 4.0, Pipeline: Release, ReleaseName: Spring);");

        Assert.Equal(ExecutionStatus.Normal, status);
        Assert.Equal("Spring", DB.Releases_GetReleaseSlim(appId, "4.0").Release_Name);
    }

    [Fact]
    public async Task ContainerTagIsTheTagOfTheBuildsImage()
    {
        var (_, log, _) = await RunPlanAsync("Log-Information \"tag $ContainerTag(web)\";",
            prepareBuild: buildId => DB.Containers_CreateContainer("web", "registry", "1.4.2", buildId));

        Assert.Equal(["tag 1.4.2"], log);
    }

    [Fact]
    public async Task ServerListHoldsTheActiveServersOfTheEnvironment()
    {
        var name = "env-" + Guid.NewGuid().ToString("N").Substring(0, 10);
        var environmentId = DB.Environments_CreateOrUpdateEnvironment(Environment_Name: name);
        DB.Servers_CreateOrUpdateServer(name + "-a", Active_Indicator: YNIndicator.Yes, EnvironmentIds_Csv: environmentId.ToString());
        DB.Servers_CreateOrUpdateServer(name + "-b", Active_Indicator: YNIndicator.No, EnvironmentIds_Csv: environmentId.ToString());
        DB.Servers_CreateOrUpdateServer(name + "-c", Active_Indicator: YNIndicator.Yes);

        var servers = new List<string>();
        await foreach (var server in new ServerListVariableSource { EnvironmentsFilter = name }.EnumerateListValuesAsync(new VariableTemplateContext()))
            servers.Add(server);

        Assert.Equal([name + "-a"], servers);
    }

    [Fact]
    public async Task SetBuildNumberChangesTheNumberOfABuildWithoutARelease()
    {
        var (status, log, buildId) = await RunPlanAsync("Set-BuildNumber 42;");

        Assert.True(status == ExecutionStatus.Normal, string.Join("\n", log));
        Assert.Equal("42", DB.Builds_GetBuildById(buildId).Build_Number);
    }

    [Fact]
    public async Task PromoteProjectBuildUsesTheUrlAndKeyItIsGivenOverThoseOfItsConnection()
    {
        BuildMasterSdkConfig.Initialize(); // as the service's start does
        var name = "pg-" + Guid.NewGuid().ToString("N").Substring(0, 10);
        DB.Credentials_CreateOrUpdateCredential(name, null, null, null, Persistence.SerializeToPersistedObjectXml(new Privobex.Extensions.Credentials.ProGetServiceCredentials { ServiceUrl = FreeLocalUrl(), APIKey = "connection-key" }), null);
        var (server, url, requests) = StartPackageServer("{\"project\":\"app\",\"version\":\"1.0.3\",\"url\":\"http://ci/3\"}");
        using (server)
        {
            var (status, log, _) = await RunPlanAsync($"ProGet::Promote-ProjectBuild (To: {name}, ProGetUrl: \"{url}\", ApiKey: given-key, ProjectName: app, Release: 1.0.3, Stage: Production);");

            Assert.True(status == ExecutionStatus.Normal, string.Join("\n", log));
        }
        var update = Assert.Single(requests, r => r.Method == "POST");
        Assert.Equal(("/api/sca/builds", "given-key"), (update.Path, update.ApiKey));
        Assert.Contains("\"stage\":\"Production\"", update.Body);
    }

    [Fact]
    public async Task ScanPublishesToTheUrlAndKeyItIsGivenOverThoseOfItsConnectionWithItsProjectType()
    {
        BuildMasterSdkConfig.Initialize(); // as the service's start does
        var name = "pg-" + Guid.NewGuid().ToString("N").Substring(0, 10);
        DB.Credentials_CreateOrUpdateCredential(name, null, null, null, Persistence.SerializeToPersistedObjectXml(new Privobex.Extensions.Credentials.ProGetServiceCredentials { ServiceUrl = FreeLocalUrl(), APIKey = "connection-key" }), null);
        var project = Path.Combine(Path.GetTempPath(), "bm-scan-" + Guid.NewGuid().ToString("N"), "App.csproj");
        Directory.CreateDirectory(Path.GetDirectoryName(project));
        File.WriteAllText(project, "<Project><ItemGroup><PackageReference Include=\"Newtonsoft.Json\" Version=\"13.0.3\" /></ItemGroup></Project>");
        var server = "local-" + Guid.NewGuid().ToString("N").Substring(0, 10);
        DB.Servers_CreateOrUpdateServer(server, Persistence.SerializeToPersistedObjectXml(new LocalAgent()), YNIndicator.Yes);
        var (proget, url, requests) = StartPackageServer("");
        using (proget)
        {
            var (status, log, _) = await RunPlanAsync($"for server {server}\n{{\n    ProGet::Scan (Project: {project}, To: {name}, ProGetUrl: \"{url}\", ApiKey: given-key, ProjectName: app, Release: 1.0.3, ProjectType: framework);\n}}");

            Assert.True(status == ExecutionStatus.Normal, string.Join("\n", log));
        }
        var import = Assert.Single(requests);
        Assert.Equal(("/api/sca/import", "given-key"), (import.Path, import.ApiKey));
        Assert.Contains("\"component\":{\"type\":\"framework\"", import.Body);
    }

    [Fact]
    public async Task FileInArtifactRequirementDoesNotApplyToABuildWithoutTheArtifact()
    {
        var (_, appId) = NewApplicationWithPipeline();
        API.Releases.CreateRelease(appId, "Release", "1.0");
        DB.Builds_CreateBuild<DeploymentVariableEntry>(appId, DB.Releases_GetReleaseSlim(appId, "1.0").Release_Id, "7", [], "Release", null, null);

        var status = await new Privobex.BuildMaster.Extensibility.PromotionRequirements.ArtifactInspectionPromotionRequirement { ArtifactName = "App", FileName = "web.config" }
            .GetStatusAsync(new Privobex.Extensibility.PromotionRequirements.PromotionContext(appId, "1.0", "7", null, null));

        Assert.Equal(Privobex.Extensibility.PromotionRequirements.PromotionRequirementState.NotApplicable, status.State);
    }

    [Fact]
    public async Task SetCommitStatusAutoSendsTheStatusOfTheRun()
    {
        BuildMasterSdkConfig.Initialize(); // as the service's start does
        var name = "repo-" + Guid.NewGuid().ToString("N").Substring(0, 10);
        var resourceId = DB.SecureResources_CreateOrUpdateSecureResource(name, null, null, "R", Persistence.SerializeToPersistedObjectXml(new RecordingGitRepository { RemoteRepositoryUrl = "https://git.test/" + name }), null);

        // The resource's type is this test's own, which other test projects on the same database can't load.
        var (status, log, _) = await RunPlanAsync($"Git::Set-CommitStatus (From: {name}, Commit: {name}, Status: auto, Description: running, NormalDescription: done, WarningDescription: warned, ErrorDescription: failed);");
        DB.SecureResources_DeleteSecureResource(resourceId);

        Assert.True(status == ExecutionStatus.Normal, string.Join("\n", log));
        Assert.Equal([("success", "done")], RecordingGitRepository.Statuses.Where(s => s.Commit == name).Select(s => (s.Status, s.Description)));
    }

    [Fact]
    public async Task CompareReleaseSequenceComparesTheGivenNumbersOutsideARelease()
    {
        var (status, log, _) = await RunPlanAsync("Log-Information \"same $CompareReleaseSequence(==, 1.0, 1.0)\";");

        Assert.True(status == ExecutionStatus.Normal, string.Join("\n", log));
        Assert.Equal(["same true"], log);
    }

    [Fact]
    public async Task ReleaseNumberPartReadsTwoPartNumbers()
    {
        var (status, log, _) = await RunPlanAsync("Log-Information \"$ReleaseNumberPart(major, 1.2) $ReleaseNumberPart(minor, 1.2) $ReleaseNumberPart(build, 1.2.3)\";");

        Assert.True(status == ExecutionStatus.Normal, string.Join("\n", log));
        Assert.Equal(["1 2 3"], log);
    }

    [Fact]
    public async Task SecureResourcePropertyReadsAPropertyOfTheResource()
    {
        var appId = DB.Applications_CreateApplication("res-" + Guid.NewGuid().ToString("N").Substring(0, 12)).Value;
        DB.SecureResources_CreateOrUpdateSecureResource("feed", null, appId, "G", Persistence.SerializeToPersistedObjectXml(new Privobex.Extensions.SecureResources.UniversalPackageSource { ApiEndpointUrl = "https://feed.test/upack/f/" }), null);

        var (status, log, _) = await RunPlanAsync("Log-Information \"url $SecureResourceProperty(feed, ApiEndpointUrl)\";", applicationId: appId);

        Assert.True(status == ExecutionStatus.Normal, string.Join("\n", log));
        Assert.Equal(["url https://feed.test/upack/f/"], log);
    }

    /// <summary>A git repository connection that keeps the commit statuses it is asked to set.</summary>
    public sealed class RecordingGitRepository : Privobex.Extensibility.Git.GitServiceRepository
    {
        public static readonly System.Collections.Concurrent.ConcurrentQueue<(string Commit, string Status, string Description)> Statuses = new();

        public override Task<string> CreatePullRequestAsync(IOperationExecutionContext context, string sourceBranch, string targetBranch, string title, string description, CancellationToken cancellationToken = default) => throw new NotSupportedException();
        public override Task MergePullRequestAsync(IOperationExecutionContext context, string id, string headCommit, string commitMessage, string method, CancellationToken cancellationToken = default) => throw new NotSupportedException();
        public override Task SetCommitStatusAsync(IOperationExecutionContext context, string commit, string status, string description, string statusContext, CancellationToken cancellationToken = default)
        {
            Statuses.Enqueue((commit, status, description));
            return Task.CompletedTask;
        }
    }

    /// <summary>A URL on a local port that nothing listens on.</summary>
    private static string FreeLocalUrl()
    {
        var tcp = new System.Net.Sockets.TcpListener(System.Net.IPAddress.Loopback, 0);
        tcp.Start();
        var url = $"http://127.0.0.1:{((System.Net.IPEndPoint)tcp.LocalEndpoint).Port}/";
        tcp.Stop();
        return url;
    }

    /// <summary>A package server on a local port that answers every request with <paramref name="body"/> and keeps each one's method, path, API key and body.</summary>
    private static (System.Net.HttpListener Server, string Url, System.Collections.Concurrent.ConcurrentQueue<(string Method, string Path, string ApiKey, string Body)> Requests) StartPackageServer(string body)
    {
        var url = FreeLocalUrl();
        var server = new System.Net.HttpListener { Prefixes = { url } };
        server.Start();
        var requests = new System.Collections.Concurrent.ConcurrentQueue<(string Method, string Path, string ApiKey, string Body)>();
        _ = Task.Run(async () =>
        {
            try
            {
                while (server.IsListening)
                {
                    var context = await server.GetContextAsync();
                    using (var reader = new StreamReader(context.Request.InputStream))
                        requests.Enqueue((context.Request.HttpMethod, context.Request.Url.AbsolutePath, context.Request.Headers["X-ApiKey"], reader.ReadToEnd()));
                    var bytes = PrivobexLib.UTF8Encoding.GetBytes(body);
                    context.Response.ContentType = "application/json";
                    context.Response.OutputStream.Write(bytes, 0, bytes.Length);
                    context.Response.Close();
                }
            }
            catch (Exception) when (!server.IsListening)
            {
            }
        });
        return (server, url, requests);
    }

    /// <summary>An application whose raft holds a one-stage pipeline named Release.</summary>
    private static (string Name, int Id) NewApplicationWithPipeline()
    {
        var name = "rel-" + Guid.NewGuid().ToString("N").Substring(0, 10);
        var appId = DB.Applications_CreateApplication(name, "MajorMinor").Value;
        var pipeline = new Pipeline { Name = "Release", Stages = [new PipelineStage { Name = "Production" }] };
        RaftItems.WriteItem(RaftItemType.Pipeline, appId, pipeline.Name, pipeline.ToJson());
        return (name, appId);
    }

    /// <summary>
    /// Runs a plan as the service runs a build's: an execution queued for a new build, its log, and the
    /// service's plan host, which finds operations and functions by script name through the extensions manager.
    /// </summary>
    private static async Task<(ExecutionStatus Status, List<string> Log, int BuildId)> RunPlanAsync(string plan, int? environmentId = null, string buildConfigurationXml = null, Action<int> prepareBuild = null, int? applicationId = null, int? releaseId = null)
    {
        var appId = applicationId ?? DB.Applications_CreateApplication("ext-" + Guid.NewGuid().ToString("N").Substring(0, 12));
        var buildId = DB.Builds_CreateBuild<DeploymentVariableEntry>(appId, releaseId, null, [], null, buildConfigurationXml, null);
        prepareBuild?.Invoke(buildId.Value);
        var executionId = new DB.Context().Executions_CreateBuildExecution<DeploymentVariableEntry>(buildId, "Build", null, null, [], null, null).Value;
        var execution = DB.Executions_GetExecution(executionId);
        execution.Environment_Id = environmentId;

        var compiled = Compiler.CompileText(plan);
        Assert.Empty(compiled.Errors);
        ExecutionStatus status;
        using (var log = ScopedExecutionLog.Create(executionId, "Plan"))
        using (var host = new PlanExecutionHost(execution, log))
            status = await host.RunAsync(compiled.Script, CancellationToken.None);

        var texts = DB.Executions_GetLogEntries(executionId, null, null, YNIndicator.No).Select(e => PrivobexLib.UTF8Encoding.GetString(e.LogEntry_Text)).ToList();
        return (status, texts, buildId.Value);
    }
}
