/*
 * Renames the build running in the current BuildMaster context. The new number is checked against
 * the other builds in the same scope, written to the database, and published as runtime variables.
 * When there is a release in context, the scope is that release's builds. Otherwise it is the
 * application's builds that have no release. An empty value or a clash with another build stops
 * the change; the first only logs an error, the second a warning, and neither throws.
 */
using System;
using System.ComponentModel;
using System.Linq;
using System.Threading.Tasks;
using static Privobex.BuildMaster.Data.DB;
using Privobex.Documentation;
using Privobex.Diagnostics;
using Privobex.Extensibility;
using Privobex.Extensibility.Operations;

namespace Privobex.BuildMaster.Extensibility.Operations.BuildMaster
{
    [ScriptAlias("Set-BuildNumber")]
    [DisplayName("Set Build Number")]
    [Description("Sets (changes) the build number of the currently executing build.")]
    [DefaultProperty(nameof(NewReleasePackageNumber))]
    [Tag("buildmaster")]
    [Tag("releases")]
    [Note("This operation will do two things: change the BuildNumber in the database and create a runtime variable named " +
        "$BuildNumber with the new build number. However, it will *not* update the execution context with the new " +
        "BuildNumber; this means that, for some operations that rely on the BuildNumber in context (instead of " +
        "looking up the BuildNumber based on the BuildId), this will likely result in a \"build not found\" or such " +
        "error. To resolve this, explicitly pass in $BuildNumber as an argument. For example, if you create an artifact " +
        "after setting the BuildNumber, explicitly pass in the BuildNumber.", Heading = "Build Number in Context")]
    [Example(@"
# The build.xml file contains a project version we wish to show users in the build number
PSCall GLOBAL::ExtractProjectVersion
(
    buildFilePath: $WorkingDirectory\build.xml,
    OutputArg => $ProjectVersionTemp
);

# This will update the build number
Set-BuildNumber $ExtractProjectVersion.$BuildNumber;
")]
    public sealed class SetBuildNumberOperation : ExecuteOperation
    {
        [Required]
        [ScriptAlias("BuildNumber")]
        [DisplayName("New build number")]
        public string NewReleasePackageNumber { get; set; }

        protected override ExtendedRichDescription GetDescription(IOperationConfiguration config)
        {
            return new ExtendedRichDescription(
                new RichDescription(
                    "Set the build number to ",
                    new Hilite(config[nameof(this.NewReleasePackageNumber)])
                )
            );
        }

        public override async Task ExecuteAsync(IOperationExecutionContext context)
        {
            // The pattern match both checks the context type and binds bmContext for the database
            // lookups below, and any other context type throws instead of logging.
            if (!(context is IBuildMasterContext bmContext))
            {
                throw new NotSupportedException("An instance of IBuildMasterContext is required for this operation");
            }

            // This progress message is logged before validation, so it appears even when the value
            // is then rejected.
            this.LogInformation($"Setting build number to {NewReleasePackageNumber}...");

            // Both null and "" are rejected here, and the method returns without touching the
            // database.
            if (string.IsNullOrEmpty(this.NewReleasePackageNumber))
            {
                this.LogError("Cannot set the build number to an empty string.");
                return;
            }

            // The data context is disposed when this block ends, and that covers the early return
            // on a duplicate number.
            using (var db = new Context())
            {
                // With a release in context, builds are scoped to that release; otherwise only
                // builds of the context application that have no release are considered.
                var builds = bmContext.ReleaseId is int rid
                    ? await db.Builds_GetBuildsForReleaseAsync(bmContext.ReleaseId, null, null)
                    : (await db.Builds_GetBuildsAsync(bmContext.ApplicationId, null, null, null)).Where(b => b.Release_Id == null);

                // The current build is found by BuildId within the same candidate set that the
                // duplicate check scans.
                var build = builds.FirstOrDefault(b => b.Build_Id == bmContext.BuildId);

                // check for other builds with this same release number
                if (builds.Where(b => b.Build_Id != bmContext.BuildId).Any(b => string.Equals(b.Build_Number, this.NewReleasePackageNumber, StringComparison.OrdinalIgnoreCase)))
                {
                    // Returning here skips the final "Build number set." message, so the warning
                    // is the last log entry.
                    this.LogWarning("There is another build that exists with the number " + NewReleasePackageNumber + "; the number will not be changed.");
                    return;
                }

                // Because this comparison also ignores case, changing only the letter case (say
                // "rc1" to "RC1") is treated as no change and nothing is written.
                if (!string.Equals(build.Build_Number, this.NewReleasePackageNumber, StringComparison.OrdinalIgnoreCase))
                {
                    // The database row is updated first. The two runtime variables below are set
                    // only after that call completes, and only when the number actually differs.
                    await db.Builds_SetBuildNumberAsync(build.Build_Id, this.NewReleasePackageNumber);

                    context.SetVariableValue("$BuildNumber", this.NewReleasePackageNumber);
                    // $PackageNumber is set to the same value as $BuildNumber, so scripts that
                    // read either name see the new number.
                    context.SetVariableValue("$PackageNumber", this.NewReleasePackageNumber);
                }
                else
                {
                    this.LogDebug("Build number is already " + NewReleasePackageNumber + ".");
                }
            }

            // This message is logged both when the number was changed and when it already matched.
            this.LogInformation("Build number set.");
        }
    }
}
