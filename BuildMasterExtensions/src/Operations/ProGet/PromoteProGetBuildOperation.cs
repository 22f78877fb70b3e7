/*
 * Promotes an existing ProGet project build to a pipeline stage. ExecuteAsync first picks a
 * credentials object from a named connection, the default connection, or a bare URL. An explicitly
 * set URL or API key then overrides that object, and empty ones are filled from it. Project name,
 * version and stage fall back to execution-context variables when they are empty. The build is
 * then looked up and, only if it is found, submitted again with the chosen stage and its own
 * existing URL.
 */
using System.ComponentModel;
using System.Threading.Tasks;
using Privobex.Diagnostics;
using Privobex.Documentation;
using Privobex.Extensibility;
using Privobex.Extensibility.Credentials;
using Privobex.Extensibility.Operations;
using Privobex.Extensions.Credentials;
using Privobex.ProGet;
using Privobex.Serialization;
using Privobex.Web;

namespace Privobex.BuildMaster.Extensibility.Operations.ProGet
{
    [DisplayName("Promote ProGet Project Build")]
    [Description("Deletes a project build in ProGet")]
    [ScriptAlias("Promote-ProjectBuild")]
    [ScriptAlias("Promote-ProjectRelease")]
    [ScriptNamespace(Namespace)]
    [Tag("proget")]
    public sealed class PromoteProGetBuildOperation : ExecuteOperation
    {
        /// <summary>
        /// Namespace feeds the ScriptNamespace attribute on the class, and ActionName matches the
        /// first script alias.
        /// </summary>
        public const string Namespace = "ProGet";
        public const string ActionName = "Promote-ProjectBuild";

        [Category("Project/Build")]
        [DisplayName("Project name")]
        [ScriptAlias("ProjectName")]
        [DefaultValue("$ApplicationName")]
        public string ProjectName { get; set; }

        [Category("Project/Build")]
        [DisplayName("Release number")]
        [ScriptAlias("Release")]
        [PlaceholderText("default ($ReleaseNumber.$BuildNumber or $BuildNumber)")]
        public string ProjectVersion { get; set; }

        [Category("Project/Build")]
        [DisplayName("Build Stage")]
        [ScriptAlias("Stage")]
        [PlaceholderText("default ($PipelineStageName)")]
        public string BuildStage { get; set; }

        [Category("Connection/Identity")]
        [DisplayName("ProGet connection")]
        [ScriptAlias("To")]
        [PlaceholderText("default")]
        [SuggestableValue(typeof(SecureCredentialsSuggestionProvider<ProGetServiceCredentials>))]
        public string ProGetConnectionName { get; set; }

        [Category("Connection/Identity")]
        [DisplayName("ProGet base URL")]
        [ScriptAlias("ProGetUrl")]
        [PlaceholderText("Use URL from ProGet connection")]
        public string ProGetUrl { get; set; }

        [Category("Connection/Identity")]
        [DisplayName("API key")]
        [ScriptAlias("ApiKey")]
        [FieldEditMode(FieldEditMode.Password)]
        [PlaceholderText("Use token from ProGet connection")]
        public string ApiKey { get; set; }

        public override async Task ExecuteAsync(IOperationExecutionContext context)
        {
            // Resolution order: the named connection first; when none is named, the default
            // connection; when neither exists, an empty credentials object, which is only accepted
            // if ProGetUrl supplies the server.
            ProGetServiceCredentials? service;
            if (string.IsNullOrWhiteSpace(this.ProGetConnectionName))
            {
                service = ProGetServiceCredentials.TryCreateDefault();
                if (service == null)
                {
                    if (string.IsNullOrWhiteSpace(this.ProGetUrl))
                    {
                        this.LogError("A default ProGet connection does not exist, and no ProGetUrl was specified.");
                        return;
                    }
                    
                    // a default connection does not exist, but there a URL specified
                    service = new ProGetServiceCredentials();
                }
            }
            else
            {
                // A connection that exists but holds another credentials type becomes null through
                // the as cast and is reported the same way as a missing one.
                service = SecureCredentials.TryCreate(this.ProGetConnectionName, context) as ProGetServiceCredentials;
                if (service == null)
                {
                    this.LogError($"Specified connection \"{this.ProGetConnectionName}\" is not a {nameof(ProGetServiceCredentials)}.");
                    return;
                }
            }

            // An explicit URL wins and is written into the credentials, so the client created from
            // them targets it; otherwise the property is filled from the connection.
            if (string.IsNullOrWhiteSpace(this.ProGetUrl))
                this.ProGetUrl = service.ServiceUrl;
            else
                service.ServiceUrl = this.ProGetUrl;

            // When no key is given it is derived from the connection: APIKey first, then Password
            // alone when the user name is "api", otherwise "user:password". For example, UserName
            // "bob" and Password "x" give "bob:x". With none of these set, the key stays empty.
            if (string.IsNullOrWhiteSpace(this.ApiKey))
            {
                if (!string.IsNullOrEmpty(service.APIKey))
                    this.ApiKey = service.APIKey;
                else if (service.UserName == "api")
                    this.ApiKey = service.Password;
                else if (!string.IsNullOrEmpty(service.Password))
                    this.ApiKey = service.UserName + ":" + service.Password;
            }
            else
                service.APIKey = this.ApiKey;

            // get project and build from context if not specified
            if (string.IsNullOrEmpty(this.ProjectName))
                this.ProjectName = (await context.ExpandVariablesAsync("$ApplicationName")).AsString();

            // With $ReleaseNumber "1.2" and $BuildNumber "5" the version becomes "1.2.5"; with no
            // release number it is just "5".
            if (string.IsNullOrEmpty(this.ProjectVersion))
            {
                var relNum = (await context.ExpandVariablesAsync("$ReleaseNumber")).AsString();
                var buildNum = (await context.ExpandVariablesAsync("$BuildNumber")).AsString();
                if (!string.IsNullOrEmpty(relNum))
                    this.ProjectVersion = relNum + "." + buildNum;
                else if (!string.IsNullOrEmpty(buildNum))
                    this.ProjectVersion = buildNum ?? "";
            }

            // This check runs after the context fallbacks, so it only fires when both the explicit
            // value and its context variable are empty.
            if (string.IsNullOrEmpty(this.ProjectName) || string.IsNullOrEmpty(this.ProjectVersion))
            {
                this.LogError("Project name and Build were not specified, and there is no build in the current context.");
                return;
            }

            // get the stage from the context if not specified
            if (string.IsNullOrWhiteSpace(this.BuildStage))
                this.BuildStage = (await context.ExpandVariablesAsync("$PipelineStageName")).AsString();

            var client = service.GetClient();

            // make sure build exists
            var build = await client.GetBuildAsync(this.ProjectName, this.ProjectVersion, context.CancellationToken);
            // A missing build is logged as a warning rather than an error, and no update is sent.
            if (build == null)
            {
                this.LogWarning($"Could not find ProGet project \"{this.ProjectName}\" Build \"{this.ProjectVersion}\").");
                return;
            }

            // Promotion is a create-or-update of the same project and version carrying the new
            // stage; Url is copied from the fetched build so its existing value is sent back.
            await client.CreateOrUpdateBuildAsync(new CreateOrUpdateBuildOptions
            {
                Project = this.ProjectName,
                Version = this.ProjectVersion,
                Url = build.Url,
                Stage = this.BuildStage
            }, context.CancellationToken);

            this.LogInformation($"ProGet project \"{this.ProjectName}\" Build \"{this.ProjectVersion}\" promoted to \"{this.BuildStage}\".");
        }

        /// <summary>
        /// The highlighted server text is built from the configured URL, the connection name and a
        /// fixed fallback text.
        /// </summary>
        protected override ExtendedRichDescription GetDescription(IOperationConfiguration config)
        {
            return new ExtendedRichDescription(
                new RichDescription("Promote ProGet Project Build"),
                new RichDescription(
                    "on ", 
                    new Hilite(AH.CoalesceString((string)config[nameof(ProGetUrl)], (string)config[nameof(ProGetConnectionName)], "default ProGet server"))
                )
            );
        }
    }
}
