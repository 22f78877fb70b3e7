/*
 * Renders a modal admin form that creates an application to build and deploy an extension from
 * source control, in one database transaction. It first finds get-source operations that accept
 * credentials and expose RepositoryUrl and DiskPath properties, then matches them against stored
 * credentials of the types those operations accept; with no match it shows only an error. The
 * Create handler checks the name is unused, then stores a build plan, a deploy plan and a
 * two-stage pipeline that names both plans. The build plan opens with the call text chosen in the
 * credentials list.
 */
using System;
using System.Linq;
using System.Reflection;
using System.Web.UI;
using System.Web.UI.WebControls;
using Privobex.BuildMaster.Data;
using static Privobex.BuildMaster.Data.Domains;
using Privobex.BuildMaster.Data.Tables;
using Privobex.BuildMaster.Extensibility;
using Privobex.BuildMaster.Extensibility.Agents;
using Privobex.BuildMaster.Pipelines;
using Privobex.BuildMaster.Web.WebApplication.Pages.Administration.Credentials;
using Privobex.BuildMaster.Web.WebApplication.Pages.Applications;
using Privobex.Data;
using Privobex.Documentation;
using Privobex.Extensibility;
using Privobex.Extensibility.Credentials;
using Privobex.Extensibility.Operations;
using Privobex.Security;
using Privobex.Web.Controls;
using Privobex.Web.Controls.ButtonLinks;
using Privobex.Web.Controls.Layout;
using Privobex.Web.Controls.SimpleHtml;
using Privobex.Web.HttpArgs;
using Privobex.Web.PageFree;

namespace Privobex.BuildMaster.Web.WebApplication.Pages.Administration.Applications
{
    /// <summary>
    /// The page is a modal that only users holding the configure-administration secured task can
    /// open.
    /// </summary>
    [ModalPage]
    [Tag("configuration")]
    [CanonicalUrl("/administration/applications/create-extension")]
    [SecuredTaskRequired(BuildMasterSecuredTask.Admin_ConfigureBuildMaster)]
    [PageTitle("Create Auto-Deploying Extension Application")]
    internal sealed class CreateNewExtensionApplication : BuildMasterSimplePage
    {
        public static string BuildUrl() => HttpArgumentProvider.BuildUrl<CreateNewExtensionApplication>();
        protected override void CreateChildControls()
        {
            // Keeps only operations whose script alias ends in "-GetSource" and that have
            // properties aliased RepositoryUrl and DiskPath, because the generated build plan
            // passes exactly those two arguments.
            var sourceControlOperations = ExtensionsManager.GetComponentsByBaseClass<Operation>()
                .Where(
                    o => o.ImplementedInterfaces.Contains(typeof(IHasCredentials))
                    && o.Tags.Contains("source-control")
                    && o.ComponentType.GetCustomAttribute<ScriptAliasAttribute>()?.Alias?.EndsWith("-GetSource") == true
                    && o.ComponentType.GetRuntimeProperties().Any(p => p.GetCustomAttribute<ScriptAliasAttribute>()?.Alias == "RepositoryUrl")
                    && o.ComponentType.GetRuntimeProperties().Any(p => p.GetCustomAttribute<ScriptAliasAttribute>()?.Alias == "DiskPath")
                );
            // Gathers the type argument T of each IHasCredentials<T> that these operations
            // implement; the list can hold duplicates until it is narrowed below.
            var credentials = (from o in sourceControlOperations
                               from i in o.ComponentType.GetInterfaces()
                               where i.IsGenericType
                               where i.GetGenericTypeDefinition() == typeof(IHasCredentials<>)
                               select i.GetGenericArguments().First()).ToList();

            // Builds every stored credential by its type name and name, and keeps a pair of the
            // object and its name only when its type is one these operations accept.
            var resourceCredentials =
                (from c in DB.Credentials_GetCredentials()
                 let rc = ResourceCredentials.Create(c.CredentialType_Name, c.Credential_Name)
                 where credentials.Contains(rc.GetType())
                 select Tuple.Create(rc, c.Credential_Name)
                ).ToList();

            // With no usable credential the page shows just the error box and never builds the
            // form.
            if (!resourceCredentials.Any())
            {
                this.MainContent.Add(
                    InfoBox.Error(
                        new B("Source Control Credentials Required. "), "Before creating an auto-deploying extension, you'll need to set up a ", new A(CredentialsOverviewPage.BuildUrl(null), "source control resource credential") { Target = "_top" }, ".",
                        string.Join(", ", sourceControlOperations.Select(o => o.Name)),
                        string.Join(", ", credentials.Select(c => c.Name))
                    )
                );
                return;
            }

            // Narrows to distinct credential types that have at least one stored credential, then
            // drops operations that accept none of them.
            credentials = credentials.Distinct().Where(c => resourceCredentials.Any(rc => c == rc.Item1.GetType())).ToList();
            sourceControlOperations = (from o in sourceControlOperations
                                       from i in o.ComponentType.GetInterfaces()
                                       where i.IsGenericType
                                       where i.GetGenericTypeDefinition() == typeof(IHasCredentials<>)
                                       where credentials.Contains(i.GetGenericArguments().First())
                                       select o).ToList();


            var txtExtensionName = new ValidatingTextBox
            {
                Required = true,
                DefaultText = "extension, e.g. WindowsSDK"
            };
            // Adds one item per pair of an operation and a stored credential of the type it
            // accepts. The item's text is the credential's description, and the fourth argument is
            // the operation's name. The value is the opening of the plan call. The alias is
            // qualified only when a namespace attribute exists and does not prefer the short form.
            // For example, alias "X-GetSource" in namespace "Ns" with a credential named "Main"
            // gives "Ns::X-GetSource\n(\n\tCredentials: Main".
            var ddlCredentials = new SelectList(
                from o in sourceControlOperations
                let alias = o.ComponentType.GetCustomAttribute<ScriptAliasAttribute>()?.Alias ?? o.Name
                let ns = o.ComponentType.GetCustomAttribute<ScriptNamespaceAttribute>()
                let fqalias = ns?.PreferUnqualified ?? true ? alias : ns.Namespace + "::" + alias
                from i in o.ComponentType.GetInterfaces()
                where i.IsGenericType
                where i.GetGenericTypeDefinition() == typeof(IHasCredentials<>)
                from rc in resourceCredentials
                where rc.Item1.GetType() == i.GetGenericArguments().First()
                select new SelectListItem(rc.Item1.GetDescription().ToString(), fqalias + "\n(\n\tCredentials: " + rc.Item2, false, o.Name)
                )
            { ID = "ddlCredentials" };
            // Whatever text is entered here is written verbatim after RepositoryUrl in the build
            // plan.
            var txtRepositoryUrl = new ValidatingTextBox
            {
                DefaultText = "Use repository path from credentials."
            };
            // Starts hidden; the Create handler shows it and appends a paragraph for each failure.
            var ctlError = new InfoBox { BoxType = InfoBoxType.Error, Visible = false };
            // The Create button's postback handler does all the work: it validates the name, then
            // writes everything inside one transaction.
            var nameError = new PostBackButtonLink(
                "Create",
                (_s, _e) =>
                {
                    var appName = txtExtensionName.Text.Trim();
                    // Compares names ignoring case. The message varies on the match's active flag,
                    // so an inactive application with the same name also blocks creation.
                    var existingApp = DB.Applications_GetApplications(null, YNIndicator.Yes).FirstOrDefault(a => string.Equals(a.Application_Name, txtExtensionName.Text.Trim(), StringComparison.OrdinalIgnoreCase));
                    if (existingApp != null)
                    {
                        ctlError.Visible = true;
                        ctlError.Controls.Add(new P($"Application names must be unique, and there is already an {(existingApp.Active_Indicator ? "" : "inactive")} application with the specified name."));
                        return;
                    }

                    // Declared outside the try so that catch and finally can reach it. It stays
                    // null if the constructor throws, which the null-conditional calls below allow
                    // for.
                    DB.Context context = null;
                    try
                    {
                        context = new DB.Context(true);
                        context.BeginTransaction();

                        // The new application's id links both plans and the pipeline to it.
                        var applicationId = (int)context.Applications_CreateApplication(
                            appName,
                            ReleaseNumberSchemes.MajorMinorRevision,
                            BuildNumberSchemes.Sequential
                        );

                        // The plan names must equal the PlanName values of the pipeline stages
                        // below, or the stages will not refer to these plans.
                        context.Plans_CreatePlan("Build " + appName, applicationId, default, PlanTypes.Deployment, CreateBuildPlan(ddlCredentials.SelectedValue, txtRepositoryUrl.Text));
                        context.Plans_CreatePlan("Deploy " + appName, applicationId, default, PlanTypes.Deployment, CreateDeployPlan());

                        var servers = context.Servers_GetServers();

                        //use the local server, if there is one
                        var agents = servers.Select(s =>
                        {
                            try { return new { Info = s, Agent = BuildMasterAgent.Create(s) }; }
                            catch { return null; }
                        })
                        .Where(s => s != null && s.Agent is Privobex.BuildMaster.Extensibility.Agents.Local.LocalAgent)
                        .Select(s => s.Info.Server_Name)
                        .Take(1)
                        .ToList();

                        // The pipeline has two stages, Build then Deploy, enforced in that order.
                        // After deployment it creates and deploys a release. Both stages share the
                        // same server list.
                        var pipeline = new Pipeline
                        {
                            Name = "Standard",
                            EnforceStageSequence = true,
                            PostDeploymentOptions = new PipelinePostDeploymentOptions
                            {
                                CreateRelease = true,
                                DeployRelease = true
                            },
                            Stages = {
                                new PipelineStage
                                {
                                    Name = "Build",
                                    Targets = {
                                        new PipelineStageTarget {
                                            PlanName = "Build " + appName,
                                            DefaultServerContext = DefaultTargetServerContext.AllInEnvironment,
                                            ServerNames = agents
                                        }
                                    }
                                },
                                new PipelineStage
                                {
                                    Name = "Deploy",
                                    Targets = {
                                        new PipelineStageTarget {
                                            PlanName = "Deploy " + appName,
                                            DefaultServerContext = DefaultTargetServerContext.AllInEnvironment,
                                            ServerNames = agents
                                        }
                                    }
                                }
                            }
                        };
                        Privobex.BuildMaster.API.Pipelines.WithContext(context).CreatePipeline(pipeline, applicationId, true);

                        // The commit happens only after the application, both plans and the
                        // pipeline are stored, so a failure in any of these leaves nothing behind.
                        context.CommitTransaction();


                        // Runs only after a successful commit and sends the parent window to the
                        // new application's page.
                        this.CloseModalWindow(ApplicationOverviewPage.BuildUrl(applicationId));
                    }
                    catch (Exception ex)
                    {
                        // Rolls back everything written so far and shows the exception's message
                        // in the error box, leaving the form open for another try.
                        context?.RollbackTransaction();
                        ctlError.Visible = true;
                        ctlError.Controls.Add(new P(ex.Message));
                    }
                    finally
                    {
                        context?.Dispose();
                    }
                }
            );

            // The error box comes first, so failure messages appear above the form.
            this.MainContent.Add(
                ctlError,
                new InfoBox(InfoBoxType.Information, "This will create an auto-deploying extension application. If you haven't already, make sure to check out the following tutorials:",
                    new Ul
                    {
                        new Li(new A("http://vendor.example/support/tutorials/creating-an-auto-deploying-custom-extension-application?utm_source=buildmaster&utm_medium=sdk&utm_campaign=bminternal5", "Creating an Auto-Deploying Custom Extension Application") { Target = "_blank" }),
                        new Li(new A("http://vendor.example/support/tutorials/cloning-and-patching-an-privobex-extension?utm_source=buildmaster&utm_medium=sdk&utm_campaign=bminternal5", "Cloning and Patching an Privobex Extension") { Target = "_blank" })
                    }
                ),
                new SlimFormField("Extension name:", txtExtensionName),
                new SlimFormField("Source control credentials:", ddlCredentials),
                new SlimFormField("Repository URL:", txtRepositoryUrl),
                new ActionButtonContainer(nameError, new CloseModalButtonLink())
            );
        }
        /// <summary>
        /// Completes the get-source call begun by the chosen list value by adding RepositoryUrl and
        /// DiskPath and closing it. The plan then stamps the release and build numbers into
        /// AssemblyInfo.cs files and restores NuGet packages. Packages go to a folder beside a
        /// solution named after the application if one exists. It then builds a project chosen the
        /// same way into bin\Release and saves that as the artifact "Extension".
        /// </summary>
        internal static byte[] CreateBuildPlan(string sourceControlPrefix, string repositoryUrl)
        {
            return PrivobexLib.UTF8Encoding.GetBytes(sourceControlPrefix + @",
    RepositoryUrl: " + repositoryUrl + @",
    DiskPath: $WorkingDirectory
);

DotNet::Write-AssemblyVersion
(
    Include: **\AssemblyInfo.cs,
    Version: $ReleaseNumber.$BuildNumber
);

set $PackagePath = packages;

if $FileExists($ApplicationName\$ApplicationName.sln)
{
    set $PackagePath = $ApplicationName\packages;
}

NuGet::Install-Packages
(
    SourceDirectory: $WorkingDirectory,
    OutputDirectory: $PackagePath
);

set $ProjectPath = $ApplicationName.csproj;

if $FileExists($ApplicationName\BuildMasterExtension\BuildMasterExtension.csproj)
{
    set $ProjectPath = $ApplicationName\BuildMasterExtension\BuildMasterExtension.csproj;
}

MSBuild::Build-Project $ProjectPath
(
    To: bin\Release
);

Create-Artifact Extension
(
    From: bin\Release
);");
        }
        /// <summary>
        /// Deploys the "Extension" artifact as a zip, renames it to the application name with a
        /// .bmx extension, and copies it into the configured extensions path, which is read each
        /// time the plan is built. It then triggers a restart.
        /// </summary>
        internal static byte[] CreateDeployPlan()
        {
            return PrivobexLib.UTF8Encoding.GetBytes(@"Deploy-Artifact Extension
(
    DeployAsZipFile: true
);

Rename-File
(
    From: Extension.zip,
    To: $ApplicationName.bmx
);

Copy-Files
(
    Include: $ApplicationName.bmx,
    To: " + BuildMasterConfig.Extensions.ExtensionsPath + @",
    Overwrite: true
);

Trigger-BuildMaster-Restart();");
        }
    }
}
