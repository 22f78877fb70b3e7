/*
 * Declares an obsolete, undisclosed operation for capturing a directory of HTML files as a report.
 * It can be called by a current alias and by an alias marked obsolete. Running it uses the
 * inherited ReportingOperationBase.ExecuteAsync, so its members only define script properties and
 * the description.
 */
using System;
using System.ComponentModel;
using System.Linq;
using Privobex.BuildMaster.Extensibility.Operations;
using Privobex.Documentation;
using Privobex.Extensibility;
using Privobex.Extensibility.Operations;
using Privobex.Web;

namespace Privobex.BuildMaster.Extensibility.Operations.Reporting
{
    [Obsolete("Directory report is no longer supported.")]
    [Undisclosed]
    [DisplayName("Capture HTML Report from Directory")]
    [Description("Captures all HTML files from a directory into a browsable build report.")]
    [ScriptAlias("Capture-HtmlDirectoryReport")]
    [ScriptAlias("Report-FromDirectory", Obsolete = true)]
    [Tag("reports")]
    public sealed class ReportFromDirectoryOperation : ReportingOperationBase
    {
        /// <summary>
        /// Not required; a blank value displays the $WorkingDirectory placeholder.
        /// </summary>
        [ScriptAlias("FromDirectory")]
        [DisplayName("From directory")]
        [PlaceholderText("$WorkingDirectory")]
        [FieldEditMode(FieldEditMode.ServerDirectoryPath)]
        public string FromDirectory { get; set; }
        /// <summary>
        /// The Index alias sets DefaultPage, the only required property in this class.
        /// </summary>
        [Required]
        [ScriptAlias("Index")]
        [DisplayName("HTML index page")]
        [Description("The HTML index page is the first page that is viewed when the report is opened and should contain links to other pages captured in the report.")]
        public string DefaultPage { get; set; }
        [ScriptAlias("Preview")]
        [DisplayName("Preview page")]
        [Description("The preview page is displayed on the build overview page.")]
        [PlaceholderText("No preview")]
        public string PreviewPage { get; set; }

        /// <summary>
        /// The title uses OutputName, the report name inherited from ReportingOperationBase; the
        /// second line shows the source directory.
        /// </summary>
        protected override ExtendedRichDescription GetDescription(IOperationConfiguration config)
        {
            return new ExtendedRichDescription(
                new RichDescription("Capture ", new Hilite(config[nameof(OutputName)]), " Report"),
                new RichDescription("from ", new DirectoryHilite(config[nameof(FromDirectory)]))
            );
        }
    }
}
