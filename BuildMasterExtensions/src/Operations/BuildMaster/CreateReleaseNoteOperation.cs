/*
 * Attaches a text note to a release of an application and, when a build number is given, links the
 * note to that build. ExecuteAsync checks the note text, looks up the application from the cache,
 * and looks up the release and optional build through one database context before writing the
 * note. It logs and returns at each missing piece instead of throwing. GetDescription shortens the
 * note for display.
 */
using System.ComponentModel;
using System.Threading.Tasks;
using Privobex.BuildMaster.Data;
using Privobex.BuildMaster.Data.Tables;
using Privobex.BuildMaster.Extensibility;
using Privobex.Diagnostics;
using Privobex.Documentation;
using Privobex.Extensibility;
using Privobex.Extensibility.Operations;
using Privobex.Web;

namespace Privobex.BuildMaster.Extensibility.Operations.BuildMaster
{
    [Tag("buildmaster")]
    [Tag("releases")]
    [ScriptAlias("Create-ReleaseNote")]
    [DisplayName("Create Release Note")]
    [Description("Attaches a release note to the current release.")]
    [Example("Create-ReleaseNote Build $ReleaseNumber.$BuildNumber deployed to ProGet.;")]
    [DefaultProperty(nameof(ReleaseNote))]
    public sealed class CreateReleaseNoteOperation : ExecuteOperation
    {
        [DisplayName("Note text")]
        [ScriptAlias("Note")]
        [FieldEditMode(FieldEditMode.Multiline)]
        public string ReleaseNote { get; set; }

        [Category("Source")]
        [DisplayName("Application name")]
        [ScriptAlias("Application")]
        [SuggestableValue(typeof(ApplicationNameSuggestionProvider))]
        [DefaultValue("$ApplicationName")]
        public string ApplicationName { get; set; }

        [Category("Source")]
        [DisplayName("Release number")]
        [ScriptAlias("Release")]
        [DefaultValue("$ReleaseNumber")]
        public string ReleaseNumber { get; set; }

        [Category("Source")]
        [DisplayName("Build number")]
        [ScriptAlias("Build")]
        [ScriptAlias("Package", Obsolete = true)]
        [PlaceholderText("none")]
        public string BuildNumber { get; set; }

        public override async Task ExecuteAsync(IOperationExecutionContext context)
        {
            // Whitespace-only text counts as empty, and this check runs before any database
            // context is opened.
            if (string.IsNullOrWhiteSpace(this.ReleaseNote))
            {
                this.LogWarning("Release note text is empty; release note not created.");
                return;
            }

            using (var db = new DB.Context())
            {
                var application = Privobex.BuildMaster.ApplicationCache.GetApplication(this.ApplicationName);
                if (application == null)
                {
                    this.LogError("Application \"" + this.ApplicationName + "\" was not found; release note not created.");
                    return;
                }

                var release = await db.Releases_GetReleaseSlimAsync(application.Application_Id, this.ReleaseNumber).ConfigureAwait(false);
                // The release is looked up by number within this application, so a number that
                // exists only in another application is not found.
                if (release == null)
                {
                    this.LogError($"Application \"{this.ApplicationName}\" has no release number \"{this.ReleaseNumber}\"; release note not created.");
                    return;
                }

                Builds_Extended build = null;
                // Without a build number, no build lookup is made and the note belongs to the
                // release alone.
                if (!string.IsNullOrEmpty(this.BuildNumber))
                {
                    build = await db.Builds_GetBuildAsync(application.Application_Id, release.Release_Number, this.BuildNumber).ConfigureAwait(false);
                }

                this.LogDebug("Creating a release note with the text: " + this.ReleaseNote);
                // If a build number was given but not found, build is null and the note is still
                // created with no build id instead of failing.
                await db.Releases_CreateOrUpdateReleaseNoteAsync(release.Release_Id, this.ReleaseNote, build?.Build_Id, null).ConfigureAwait(false);
                this.LogInformation("Release note created.");
            }
        }

        protected override ExtendedRichDescription GetDescription(IOperationConfiguration config)
        {
            var releaseNote = config[nameof(this.ReleaseNote)].ToString();
            // Text longer than 20 characters is cut to its first 17 plus "...", which keeps the
            // result at 20. A 25-character note shows 17 characters and the ellipsis, while a note
            // of exactly 20 is shown whole.
            releaseNote = releaseNote.Length > 20 ?
                releaseNote.Substring(0, 17) + "..." : releaseNote;

            return new ExtendedRichDescription(
                new RichDescription("Attach Release Note"),
                new RichDescription(
                    "with text ",
                    new Hilite(releaseNote)
                )
            );
        }
    }
}
