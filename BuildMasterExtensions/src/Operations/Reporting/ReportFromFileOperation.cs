/*
 * Declares an obsolete, undisclosed operation for capturing a single text or HTML file as a
 * report. It adds a required path and an optional HTML flag, while running it uses the inherited
 * ReportingOperationBase.ExecuteAsync.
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
    [Obsolete("File report is no longer supported.")]
    [Undisclosed]
    [DisplayName("Capture Report from File")]
    [Description("Captures a plain text or HTML file as a build report.")]
    [ScriptAlias("Capture-FileReport")]
    [DefaultProperty(nameof(FileName))]
    [Tag("reports")]
    [ScriptNamespace("Reports", PreferUnqualified = true)]
    public sealed class ReportFromFileOperation : ReportingOperationBase
    {
        [Required]
        [ScriptAlias("Path")]
        [DisplayName("From file")]
        [PlaceholderText("$WorkingDirectory")]
        [FieldEditMode(FieldEditMode.ServerFilePath)]
        public string FileName { get; set; }
        /// <summary>
        /// Nullable so that there are three states: true, false, and null, which the placeholder
        /// presents as auto-detect.
        /// </summary>
        [ScriptAlias("Html")]
        [DisplayName("HTML format")]
        [PlaceholderText("Auto-detect")]
        public bool? Html { get; set; }

        /// <summary>
        /// As in the directory report, the title is built from the inherited OutputName, and the
        /// second line shows the configured file path.
        /// </summary>
        protected override ExtendedRichDescription GetDescription(IOperationConfiguration config)
        {
            return new ExtendedRichDescription(
                new RichDescription("Capture ", new Hilite(config[nameof(OutputName)]), " Report"),
                new RichDescription("from ", new DirectoryHilite(config[nameof(FileName)]))
            );
        }
    }
}
