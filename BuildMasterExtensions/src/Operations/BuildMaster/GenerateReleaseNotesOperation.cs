/*
 * Writes an HTML release-notes file on the agent by copying an embedded HTML template line by
 * line. The template line holding the [[MainContent]] marker is replaced with a body built from
 * database records for the current release, its pipeline execution, its issues and its release
 * notes. ExecuteAsync requires a BuildMaster context, resolves the target path, creates its
 * directory, opens the file and loads all data before it streams the template. WriteHtmlBody
 * writes the body sections in a fixed order, which the script flags switch on or off.
 * WriteDetailRow formats the rows of the summary table.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Security;
using System.Security.Cryptography;
using System.Text;
using System.Threading.Tasks;
using Privobex.Agents;
using Privobex.BuildMaster.Data;
using Privobex.BuildMaster.Data.Tables;
using Privobex.BuildMaster.Web;
using Privobex.Data;
using Privobex.Diagnostics;
using Privobex.Documentation;
using Privobex.Extensibility;
using Privobex.Extensibility.Operations;
using Privobex.IO;
using Privobex.Web;
using Privobex.Web.Controls;

namespace Privobex.BuildMaster.Extensibility.Operations.BuildMaster
{
    [DisplayName("Generate Release Notes")]
    [Description("Generates an HTML file containing the BuildMaster release notes and/or issues from the application's issue tracking provider.")]
    [ScriptAlias("Generate-ReleaseNotes")]
    [Tag("files")]
    [Example(@"
# generates an HTML file containing this application's issues with descriptions along with release notes
Generate-ReleaseNotes(
    Name: notes.html
);
")]
    public sealed class GenerateReleaseNotesOperation: ExecuteOperation
    {
        /// <summary>
        /// ExecuteAsync resolves this value against the execution context before it creates the
        /// directory and opens the file, so a relative name lands in the context's working
        /// location.
        /// </summary>
        [Required]
        [ScriptAlias("Name")]
        [DisplayName("File name")]
        [FieldEditMode(FieldEditMode.FilePath)]
        public string FileName { get; set; }
        [DefaultValue(true)]
        [ScriptAlias("IncludeReleaseNotes")]
        [DisplayName("Include release notes")]
        public bool IncludeReleaseNotes { get; set; } = true;
        [DefaultValue(true)]
        [ScriptAlias("IncludeIssueSummary")]
        [DisplayName("Include issue summary")]
        public bool IncludeIssueSummary { get; set; } = true;
        /// <summary>
        /// This flag only takes effect when IncludeIssueSummary is true, because descriptions are
        /// written inside the issue summary rows.
        /// </summary>
        [DefaultValue(true)]
        [ScriptAlias("IncludeIssueDescriptions")]
        [DisplayName("Include issue descriptions")]
        public bool IncludeIssueDescriptions { get; set; } = true;
        /// <summary>
        /// When false, the filter in ExecuteAsync keeps every issue the query returns; when true,
        /// it keeps only those whose Closed_Indicator is true.
        /// </summary>
        [Category("Advanced")]
        [ScriptAlias("ClosedIssuesOnly")]
        [DisplayName("Closed issues only")]
        public bool ClosedIssuesOnly { get; set; }
        /// <summary>
        /// The text is written unencoded into a style element placed before the heading. A value
        /// that is null, empty or only whitespace produces no style element.
        /// </summary>
        [Category("Advanced")]
        [ScriptAlias("CustomCss")]
        [DisplayName("Custom CSS")]
        [FieldEditMode(FieldEditMode.Multiline)]
        public string CustomCss { get; set; }
        /// <summary>
        /// True opens the file with FileMode.Create, which replaces existing content. False uses
        /// FileMode.CreateNew, which expects that no file exists at the path yet.
        /// </summary>
        [Category("Advanced")]
        [ScriptAlias("Overwrite")]
        [DisplayName("Overwrite")]
        public bool Overwrite { get; set; }

        public async override Task ExecuteAsync(IOperationExecutionContext context)
        {
            // Release and application ids come only from the BuildMaster context, so any other
            // context is rejected before a file or database call is made.
            var bmContext = context as IBuildMasterContext;
            if (bmContext == null)
            {
                throw new NotSupportedException("An instance of IBuildMasterContext is required for this operation");
            }

            this.LogInformation("Generating release notes file " + this.FileName + "...");
            var fileOps = await context.Agent.GetServiceAsync<IFileOperationsExecuter>();

            var fileName = context.ResolvePath(this.FileName);
            this.LogDebug("Notes file path: " + fileName);
            // The parent directory is created first so that opening a file in a folder that does
            // not exist yet can succeed.
            await fileOps.CreateDirectoryAsync(PathEx.GetDirectoryName(fileName));
            // Disposal runs in reverse order, so the StreamWriter is disposed before the file
            // stream beneath it.
            using(var db = new DB.Context())
            using (var file = await fileOps.OpenFileAsync(fileName, this.Overwrite ? FileMode.Create : FileMode.CreateNew, FileAccess.Write))
            using (var output = new StreamWriter(file, PrivobexLib.UTF8Encoding))
            using (var templateStream = this.GetTemplateStream())
            using (var templateReader = new StreamReader(templateStream))
            {
                string line;
                // The release is looked up by the context's ReleaseId, and its Release_Id then
                // keys the issue and release-note queries.
                var release = await db.Releases_GetReleaseSlimByIdAsync(bmContext.ReleaseId);
                var execution = await db.Builds_GetPipelineStageTargetExecutionAsync(context.ExecutionId);
                var issuesList = await db.Issues_GetIssuesAsync(bmContext.ApplicationId, release.Release_Id);
                var issues = issuesList.Where(i => this.ClosedIssuesOnly == false || i.Closed_Indicator == true).ToList();
                var notes = await db.Releases_GetReleaseNotesAsync(release.Release_Id, null);
                // Every line that contains the marker is replaced as a whole, so any other text on
                // that line is dropped. A template with the marker twice would get the body twice.
                while ((line = templateReader.ReadLine()) != null)
                {
                    if (line.IndexOf("[[MainContent]]") > -1)
                    {
                        this.WriteHtmlBody(output, release, execution, issues, notes);
                    }
                    else
                    {
                        output.WriteLine(line);
                    }
                }

                // All buffered text is flushed while the file stream is still open.
                await output.FlushAsync();
            }

            this.LogInformation("Release notes file generated.");
        }

        /// <summary>
        /// The Type overload prefixes the resource name with the class's namespace, so the HTML
        /// file must be embedded under that namespace.
        /// </summary>
        private Stream GetTemplateStream()
        {
            return typeof(GenerateReleaseNotesOperation).Assembly.GetManifestResourceStream(typeof(GenerateReleaseNotesOperation), "GenerateReleaseNotesOperationTemplate.html");
        }
        /// <summary>
        /// The file name is read from the raw configuration by property name, so the summary shows
        /// the value as it was entered rather than the resolved path.
        /// </summary>
        protected override ExtendedRichDescription GetDescription(IOperationConfiguration config)
        {
            return new ExtendedRichDescription(
                new RichDescription(
                    "Generate Release Notes File ", new Hilite((string)config[nameof(this.FileName)])
                )
            );
        }
        /// <summary>
        /// The body is written in this order: optional custom style, heading, detail table, then
        /// the issue table and the notes table when their flags are set.
        /// </summary>
        private void WriteHtmlBody(TextWriter output, Releases_Slim release, PipelineStageTargetExecutions_Extended execution, IList<Issues_Extended> issues, IList<ReleaseNotes_Extended> notes)
        {
            using (var writer = new SlimHtmlTextWriter(output))
            {
                if (!string.IsNullOrWhiteSpace(this.CustomCss))
                {
                    writer.WriteStartTag("style");
                    writer.WriteAttribute("type", "text/css");
                    writer.Write(this.CustomCss);
                    writer.WriteEndTag();
                }

                writer.WriteStartTag("h1");
                writer.WriteEncodedText(release.Application_Name + " " + release.Release_Name);
                writer.WriteEndTag();
                writer.WriteStartTag("table");
                writer.WriteAttribute("class", "styled-table");
                // The row classes alternate as even, odd, even by hand, since rows are written one
                // at a time.
                WriteDetailRow(writer, "even", "Build", execution.Build_Number);
                // The cell combines the formatted UTC start time with the stage name, for example
                // "<start time> to Production".
                WriteDetailRow(writer, "odd", "Deployment Started", WUtil.FormatUtcDateTime(execution.ExecutionStart_Date) + " to " + execution.PipelineStage_Name);
                WriteDetailRow(writer, "even", "Pipeline", execution.Pipeline_Name);
                writer.WriteEndTag();

                if (this.IncludeIssueSummary)
                {
                    writer.WriteStartTag("table");
                    writer.WriteAttribute("class", "styled-table");
                    writer.WriteStartTag("tr");
                    writer.WriteStartTag("th");
                    writer.Write("Issues");
                    writer.WriteEndTag();
                    writer.WriteEndTag();
                    foreach (var issue in issues)
                    {
                        writer.WriteStartTag("tr");
                        writer.WriteStartTag("td");
                        // The tracker's own issue id is shown when present; otherwise the internal
                        // numeric Issue_Id stands in.
                        writer.WriteEncodedText(issue.IssueTracker_IssueId_Text ?? issue.Issue_Id.ToString()); //ISSUE ID                                
                        writer.Write(" - ");
                        writer.WriteEncodedText(issue.Title_Text);
                        writer.Write(" (");
                        // An issue with a tracker id shows the tracker's status text. One without
                        // shows "Closed" or "Open" from Closed_Indicator, for example "(Closed)"
                        // when the indicator is true.
                        writer.WriteEncodedText(issue.IssueTracker_IssueId_Text != null ? issue.IssueTracker_IssueStatus_Text : issue.Closed_Indicator ? "Closed" : "Open");
                        writer.Write(")");
                        if (this.IncludeIssueDescriptions)
                        {
                            // A literal line break is written unencoded so the description starts
                            // on a new line within the same cell.
                            writer.Write("<br />");
                            writer.WriteEncodedText(issue.Description_Text);
                        }
                        writer.WriteEndTag();
                        writer.WriteEndTag();
                    }

                    // A placeholder row keeps the table from being empty when no issues remain
                    // after filtering.
                    if (issues.Count == 0)
                    {
                        writer.WriteStartTag("tr");
                        writer.WriteStartTag("td");
                        writer.WriteEncodedText("There are no issues to display for this release.");
                        writer.WriteEndTag();
                        writer.WriteEndTag();
                    }

                    writer.WriteEndTag();
                }

                if (this.IncludeReleaseNotes)
                {
                    writer.WriteStartTag("table");
                    writer.WriteAttribute("class", "styled-table");
                    writer.WriteStartTag("tr");
                    writer.WriteStartTag("th");
                    writer.Write("Notes");
                    writer.WriteEndTag();
                    writer.WriteEndTag();
                    // Each note becomes one row: its sequence number in the first cell, then the
                    // bold author, the note text and a last-edited line in the second cell.
                    foreach (var note in notes)
                    {
                        writer.WriteStartTag("tr");
                        writer.WriteStartTag("td");
                        // The sequence number is written without encoding, unlike the text fields
                        // around it.
                        writer.Write(note.ReleaseNote_Sequence);
                        writer.WriteEndTag();
                        writer.WriteStartTag("td");
                        writer.WriteStartTag("b");
                        writer.WriteEncodedText(note.CreatedBy_User_Name);
                        writer.Write(": ");
                        writer.WriteEndTag();
                        writer.WriteEncodedText(note.Notes_Text);
                        writer.Write("<br />Last edited ");
                        writer.WriteEncodedText(WUtil.FormatFriendlyUserActionTime(note.ModifiedBy_User_Name, note.ModifiedOn_Date));
                        writer.WriteEndTag();
                        writer.WriteEndTag();
                    }

                    // This placeholder mirrors the one for issues and is shown only when the notes
                    // query returned nothing.
                    if (notes.Count == 0)
                    {
                        writer.WriteStartTag("tr");
                        writer.WriteStartTag("td");
                        writer.WriteEncodedText("There are no release notes to display for this release.");
                        writer.WriteEndTag();
                        writer.WriteEndTag();
                    }
                    writer.WriteEndTag();
                }

                // The body is pushed into output here, before ExecuteAsync continues copying the
                // template lines that follow the marker.
                writer.Flush();
            }
        }
        /// <summary>
        /// Writes a two-cell table row with the given CSS class. The title is HTML-encoded, while
        /// the content goes through as LiteralHtml without encoding.
        /// </summary>
        private static void WriteDetailRow(SlimHtmlTextWriter writer, string cssClass, string title, LiteralHtml content)
        {
            writer.WriteStartTag("tr");
            writer.WriteAttribute("class", cssClass);
            writer.WriteStartTag("td");
            writer.WriteEncodedText(title);
            writer.WriteEndTag();
            writer.WriteStartTag("td");
            writer.Write(content);
            writer.WriteEndTag();
            writer.WriteEndTag();
        }
    }
}
