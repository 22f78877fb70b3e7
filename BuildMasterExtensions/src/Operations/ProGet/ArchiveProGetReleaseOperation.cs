/*
 * Archives a ProGet build by marking it inactive. ExecuteAsync first resolves a
 * ProGetServiceCredentials object from the named connection or the default connection. Failing
 * both, it makes a blank one, but only when a URL is given. It then reconciles the URL and API key
 * between the operation properties and that object. Project name and version fall back to the
 * execution's $ApplicationName, $ReleaseNumber and $BuildNumber. A client made from the credential
 * object looks the build up and, if it is found, re-submits it with Active set to false and its
 * existing Url.
 */
using System.ComponentModel;
using System.Threading.Tasks;
using Privobex.BuildMaster;
using Privobex.BuildMaster.Extensibility;
using Privobex.BuildMaster.Extensibility.Operations;
using Privobex.Diagnostics;
using Privobex.Documentation;
using Privobex.Extensibility;
using Privobex.Extensibility.Credentials;
using Privobex.Extensibility.Operations;
using Privobex.Extensions.Credentials;
using Privobex.Web;

namespace Privobex.BuildMaster.Extensibility.Operations.ProGet
{
    [DisplayName("Archive ProGet Project Build")]
    [Description("Archives a project build in ProGet, so that it doesn't show up as an active build.")]
    [ScriptAlias("Archive-ProjectBuild")]
    [ScriptAlias("Archive-ProjectRelease")]
    [ScriptAlias("Delete-ProjectRelease")]
    [ScriptNamespace("ProGet")]
    [Tag("proget")]
    public sealed class ArchiveProGetReleaseOperation : ExecuteOperation
    {
        /// <summary>
        /// These constants repeat the script namespace and the first script alias given in the
        /// attributes above.
        /// </summary>
        public const string Namespace = "ProGet";
        public const string ActionName = "Archive-ProjectBuild";

        [Category("Project/Release")]
        [ScriptAlias("ProjectName")]
        [DisplayName("Project name")]
        [DefaultValue("$ApplicationName")]
        public string ProjectName { get; set; }
        /// <summary>
        /// Left blank, ExecuteAsync builds the version from the release and build numbers of the
        /// current execution.
        /// </summary>
        [Category("Project/Release")]
        [ScriptAlias("Build")]
        [ScriptAlias("Release")]
        [DisplayName("Build Version")]
        [PlaceholderText("default ($ReleaseNumber.$BuildNumber or $BuildNumber)")]
        public string ProjectVersion { get; set; }
        /// <summary>
        /// Names a secure credential that must resolve to ProGetServiceCredentials; blank means the
        /// default connection is tried.
        /// </summary>
        [Category("Connection/Identity")]
        [ScriptAlias("To")]
        [DisplayName("ProGet connection")]
        [SuggestableValue(typeof(SecureCredentialsSuggestionProvider<ProGetServiceCredentials>))]
        [PlaceholderText("default")]
        public string ProGetConnectionName { get; set; }
        /// <summary>
        /// When set, this replaces the credential's ServiceUrl; when blank, ExecuteAsync fills it
        /// from the credential.
        /// </summary>
        [Category("Connection/Identity")]
        [ScriptAlias("ProGetUrl")]
        [DisplayName("ProGet base URL")]
        [PlaceholderText("Use URL from ProGet connection")]
        public string ProGetUrl { get; set; }
        [ScriptAlias("ApiKey")]
        [DisplayName("API key")]
        [Category("Connection/Identity")]
        [FieldEditMode(FieldEditMode.Password)]
        [PlaceholderText("Use token from ProGet connection")]
        public string ApiKey { get; set; }

        public override async Task ExecuteAsync(IOperationExecutionContext context)
        {
            ProGetServiceCredentials service;
            // With no connection name the default connection is used; a missing default is
            // accepted only when ProGetUrl supplies the server.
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
                    // This blank credential object exists to carry ProGetUrl and ApiKey into
                    // GetClient below.
                    service = new ProGetServiceCredentials();
                }
            }
            else
            {
                // The as cast yields null for a connection of another credential type, which ends
                // the operation with an error.
                service = SecureCredentials.TryCreate(this.ProGetConnectionName, context) as ProGetServiceCredentials;
                if (service == null)
                {
                    this.LogError($"Specified connection \"{this.ProGetConnectionName}\" is not a {nameof(ProGetServiceCredentials)}.");
                    return;
                }
            }

            // An explicit ProGetUrl overrides the credential; otherwise the operation takes the
            // credential's URL.
            if (string.IsNullOrWhiteSpace(this.ProGetUrl))
                this.ProGetUrl = service.ServiceUrl;
            else
                service.ServiceUrl = this.ProGetUrl;
            // Without an explicit key, one is derived in this order: the credential's APIKey, then
            // the password when the user name is exactly "api", then "user:password". For example,
            // user deploy with password s3 gives "deploy:s3". With no password either, ApiKey
            // stays blank. Only an explicit key is written back to the credential object.
            if (string.IsNullOrWhiteSpace(this.ApiKey))
            {
                if (!string.IsNullOrEmpty(service?.APIKey))
                {
                    this.ApiKey = service.APIKey;
                }
                else if (service?.UserName == "api")
                {
                    this.ApiKey = service.Password;
                }
                else if (!string.IsNullOrEmpty(service?.Password))
                {
                    this.ApiKey = service.UserName + ":" + service.Password;
                }
            }
            else
            {
                service.APIKey = this.ApiKey;
            }

            if (string.IsNullOrEmpty(this.ProjectName))
                this.ProjectName = (await context.ExpandVariablesAsync("$ApplicationName")).AsString();
            if (string.IsNullOrEmpty(this.ProjectVersion))
            {
                // Release 2.1 and build 7 give "2.1.7"; an empty release number gives just "7";
                // both empty leave the version empty for the check below.
                var relNum = (await context.ExpandVariablesAsync("$ReleaseNumber")).AsString();
                var buildNum = (await context.ExpandVariablesAsync("$BuildNumber")).AsString();
                if (!string.IsNullOrEmpty(relNum))
                    this.ProjectVersion = relNum + "." + buildNum;
                else if (!string.IsNullOrEmpty(buildNum))
                    this.ProjectVersion = buildNum ?? "";
            }
            if (string.IsNullOrEmpty(this.ProjectName) || string.IsNullOrEmpty(this.ProjectVersion))
            {
                this.LogError("Project name and Release were not specified, and there is no build in the current context.");
                return;
            }
            // The client comes from the credential object, which carries any explicit ProGetUrl and
            // ApiKey set above.
            var client = service.GetClient();
            // The build is read first so that its Url can be sent back with the update; a missing
            // build ends the operation with a warning rather than an error.
            var build = await client.GetBuildAsync(this.ProjectName, this.ProjectVersion, context.CancellationToken);
            if (build == null)
            {
                this.LogWarning($"Could not find ProGet project \"{this.ProjectName}\" Release \"{this.ProjectVersion}\").");
                return;
            }
            // Re-posting the same project and version with Active false is what archives the
            // build.
            await client.CreateOrUpdateBuildAsync(new Privobex.ProGet.CreateOrUpdateBuildOptions
            {
                Project = this.ProjectName,
                Version = this.ProjectVersion,
                Url = build.Url,
                Active = false
            }, context.CancellationToken);
            this.LogInformation($"ProGet project \"{this.ProjectName}\" Release \"{this.ProjectVersion}\" archived.");
        }

        protected override ExtendedRichDescription GetDescription(IOperationConfiguration config) => new ExtendedRichDescription(
            new RichDescription("Archive ProGet Project Release"),
            new RichDescription("on ", new Hilite(AH.CoalesceString(config[nameof(ProGetUrl)], config[nameof(ProGetConnectionName)], "default ProGet server")))
        );
    }
}
