/*
 * Exports a BuildMaster application, with its history, as a package and uploads it to a universal
 * package feed. ExecuteAsync first resolves the application from the cache and then the named
 * package source, and it fails with ExecutionFailureException if either one is missing. It then
 * builds a version from the local time, streams the export, and uploads that stream through a feed
 * client made from the source name and the context's credentials. GetDescription only formats the
 * configured names for display.
 */
using System;
using System.ComponentModel;
using System.Threading.Tasks;
using Privobex.Agents;
using Privobex.BuildMaster.Data.Tables;
using Privobex.BuildMaster.Extensibility;
using Privobex.Diagnostics;
using Privobex.Documentation;
using Privobex.ExecutionEngine.Executer;
using Privobex.Extensibility;
using Privobex.Extensibility.Agents;
using Privobex.Extensibility.Credentials;
using Privobex.Extensibility.Operations;
using Privobex.Extensions.SecureResources;
using Privobex.Web;
using MDB = Privobex.BuildMaster.Data.DB;

namespace Privobex.BuildMaster.Extensibility.Operations.BuildMaster
{
    [Privobex.Documentation.Tag("buildmaster")]
    [Privobex.Documentation.Tag("applications")]
    [ScriptAlias("Backup-Application")]
    [DisplayName("Backup Application")]
    [Description("Exports an application to a package source.")]
    [ScriptNamespace("System")]
    public sealed class BackupApplicationOperation : ExecuteOperation
    {
        [DisplayName("Application name")]
        [ScriptAlias("Application")]
        [DefaultValue("$ApplicationName")]
        [SuggestableValue(typeof(ApplicationNameSuggestionProvider))]
        public string ApplicationName { get; set; }

        [Required]
        [DisplayName("Package source")]
        [ScriptAlias("PackageSource")]
        public string PackageSource { get; set; }

        public override async Task ExecuteAsync(IOperationExecutionContext context)
        {
            var application = Privobex.BuildMaster.ApplicationCache.GetApplication(this.ApplicationName) ?? throw new ExecutionFailureException($"Could not find an application named \"{this.ApplicationName}\".");

            // A "global::" prefix is stripped and the rest is looked up with no application id;
            // any other name is looked up under this application's id.
            var packageSource = this.PackageSource.StartsWith("global::")
                ? MDB.SecureResources_GetSecureResourceByName(this.PackageSource.Substring("global::".Length), null, "G")
                : MDB.SecureResources_GetSecureResourceByName(this.PackageSource, application.Application_Id, "G");
            // Fails both when nothing was found and when the resource found is some other kind
            // than a UniversalPackageSource.
            if (!(packageSource?.Resource is UniversalPackageSource))
                throw new ExecutionFailureException($"Could not find a package source named \"{this.PackageSource}\".");

            var client = new Privobex.BuildMaster.Packages.DecrepitProGetClient(this.PackageSource, (ICredentialResolutionContext)context);

            var date = DateTime.Now;
            // The version is major.minor.patch from local time: major is (year - 2000) * 100 +
            // month, minor is the day, and patch is hour * 100 + minute. For example, month 3 in a
            // year 24 past 2000 gives 2403, 14:05 gives 1405 and 09:30 gives 930, since no part is
            // zero-padded.
            var packageVersion = $"{(((date.Year - 2000) * 100) + date.Month)}.{date.Day}.{(date.Hour * 100) + date.Minute}";

            using (var stream = await new Privobex.BuildMaster.Applications.ImportExport.ExportApplicationExecution()
            {
                PackageVersion = packageVersion,
                IncludeHistory = true,
                PackageSourceId = packageSource.SecureResource_Id
            }.ExportApplicationAsync(
                application.Application_Id, 
                this,
                context.CancellationToken
            ))
            {
                this.LogInformation("Uploading package to feed...");
                // The upload runs inside the using block so that the export stream stays open
                // until the feed has read it.
                await client.UpackFeed.UploadPackageAsync(stream, context.CancellationToken);
            }
        }

        protected override ExtendedRichDescription GetDescription(IOperationConfiguration config)
        {
            var applicationName = config[nameof(ApplicationName)];
            var packageSource = config[nameof(PackageSource)];

            return new ExtendedRichDescription(
                new RichDescription(
                    "Back up ",
                    string.IsNullOrEmpty(applicationName) ? (object)"current application" : new ApplicationHilite(applicationName),
                    " to ",
                    new Hilite(packageSource)
                )
            );
        }
    }
}
