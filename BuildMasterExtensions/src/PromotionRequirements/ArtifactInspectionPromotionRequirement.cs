/*
 * Checks, as a promotion gate, that a named artifact of the build being promoted holds a file at a
 * given path and, if asked, that the file's text contains a given substring. GetStatusAsync finds
 * the build, opens the artifact as a zip archive and makes three checks in order: the artifact,
 * then the entry, then the text. The first check that fails decides the state. GetDescription
 * builds the summary from the same settings without reading any data.
 */
using System;
using System.ComponentModel;
using System.Threading.Tasks;
using Privobex.BuildMaster.Artifacts;
using Privobex.BuildMaster.Web;
using Privobex.Documentation;
using Privobex.Extensibility;
using Privobex.Extensibility.PromotionRequirements;
using Privobex.Serialization;

namespace Privobex.BuildMaster.Extensibility.PromotionRequirements
{
    [DisplayName("File in Artifact")]
    [Description("Verifies that a file exists in an Artifact before a promotion to the pipeline stage.")]
    public sealed class ArtifactInspectionPromotionRequirement : PromotionRequirement
    {
        [Persistent]
        [DisplayName("Artifact name")]
        public string ArtifactName { get; set; }
        /// <summary>
        /// Passed unchanged to GetEntry on the opened archive; separators and case are not adjusted
        /// first.
        /// </summary>
        [Persistent]
        [DisplayName("Relative file path")]
        [Description("The path is relative to the root of the artifact; e.g. web.config or directory/sub/file.txt.")]
        [Required]
        public string FileName { get; set; }
        /// <summary>
        /// When this is null or empty, only the file's presence is checked and its content is never
        /// read.
        /// </summary>
        [Persistent]
        [DisplayName("Text within file")]
        [Description("If specified, the file must contain the specified text")]
        [Privobex.Documentation.PlaceholderText("any content")]
        public string TextMatch { get; set; }
        /// <summary>
        /// Defaults to true, so an absent artifact reports NotApplicable rather than Waiting unless
        /// this is turned off.
        /// </summary>
        [Persistent]
        [DisplayName("Require for promotion only if Artifact exists")]
        public bool RequireOnlyIfArtifactExists { get; set; } = true;
        public override async Task<PromotionRequirementStatus> GetStatusAsync(PromotionContext context)
        {
            // The build is found by the promotion's release and build numbers; .Value throws when
            // there is no such build.
            int? buildId = (await BuildMaster.Data.DB.Builds_GetBuildAsync(context.ApplicationId, AH.NullIf(context.ReleaseNumber, string.Empty), context.BuildNumber))?.Build_Id;

            var artifact = await Artifact.GetArtifactAsync(buildId.Value, this.ArtifactName);
            // A missing artifact is NotApplicable when RequireOnlyIfArtifactExists is set and
            // Waiting otherwise.
            if (artifact == null)
                return new PromotionRequirementStatus(this.RequireOnlyIfArtifactExists ? PromotionRequirementState.NotApplicable : PromotionRequirementState.Waiting, new RichDescription(new Hilite(ArtifactName), " artifact does not exist."));
            // The archive stays open until a result is returned, so the entry found below can
            // still be opened and read.
            using (var zip = await artifact.OpenZipAsync())
            {
                var entry = zip.GetEntry(this.FileName);
                // A missing entry gives Waiting even when RequireOnlyIfArtifactExists is set,
                // because that setting only covers a missing artifact.
                if (entry == null)
                    return new PromotionRequirementStatus(PromotionRequirementState.Waiting, new RichDescription(new Hilite(this.ArtifactName), " artifact does not contain ", new Hilite(this.FileName), "."));
                if (string.IsNullOrEmpty(this.TextMatch))
                    return new PromotionRequirementStatus(PromotionRequirementState.Passing, new RichDescription(new Hilite(this.ArtifactName), " artifact contains ", new Hilite(this.FileName), "."));
                string content;
                // The whole entry is read into memory as text, using StreamReader's default
                // encoding with byte-order-mark detection.
                using (var reader = new System.IO.StreamReader(entry.Open()))
                    content = await reader.ReadToEndAsync();

                // IndexOf without a comparison argument is case-sensitive, so a TextMatch of
                // "debug" does not match a file that contains only "Debug".
                if (content.IndexOf(this.TextMatch) >= 0)
                    return new PromotionRequirementStatus(PromotionRequirementState.Passing, new RichDescription(new Hilite(this.FileName), " in ", new Hilite(this.ArtifactName), " artifact contains ", new Hilite(this.TextMatch), "."));
                else
                    return new PromotionRequirementStatus(PromotionRequirementState.Waiting, new RichDescription(new Hilite(this.FileName), " in ", new Hilite(this.ArtifactName), " artifact does not contain ", new Hilite(this.TextMatch), "."));
            }
        }
        public override RichDescription GetDescription()
        {
            // The summary has no closing period unless a text match is appended, and that appended
            // part supplies one.
            var description = new RichDescription(new Hilite(this.ArtifactName), " artifact contains ", new Hilite(this.FileName));
            if (!string.IsNullOrEmpty(this.TextMatch))
                description.AppendContent(" with matching text ", new Hilite(this.TextMatch), ".");

            return description;
        }
    }
}
