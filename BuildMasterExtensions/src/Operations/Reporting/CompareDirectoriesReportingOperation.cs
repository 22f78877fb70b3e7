/*
 * Declares an obsolete, undisclosed directory comparison report operation. It takes a from
 * directory, a to directory and an include-unchanged switch as script properties. Running it falls
 * through to the inherited ReportingOperationBase.ExecuteAsync, so the class's own code only
 * describes the configuration.
 */
using System;
using System.ComponentModel;
using System.IO;
using System.Linq;
using Privobex.BuildMaster.Extensibility.Operations;
using Privobex.Diagnostics;
using Privobex.Documentation;
using Privobex.Extensibility;
using Privobex.Extensibility.Operations;
using Privobex.Web;

namespace Privobex.BuildMaster.Extensibility.Operations.Reporting
{
    [Obsolete("Directory comparison is no longer supported.")]
    [Undisclosed]
    [DisplayName("Directory Comparison Report")]
    [Description("Compares the contents of two directories and generates a diff report.")]
    [ScriptAlias("Compare-Directories")]
    [Tag("reports")]
    [ScriptNamespace("Reports", PreferUnqualified = true)]
    public sealed class CompareDirectoriesReportingOperation : ReportingOperationBase
    {
        /// <summary>
        /// Both paths are required; the description shows them with DirectoryHilite, with the
        /// previous directory first.
        /// </summary>
        [DisplayName("Previous directory")]
        [Description("The \"reference\" or \"from\" directory containing the initial state of the files and subdirectories.")]
        [ScriptAlias("From")]
        [FieldEditMode(FieldEditMode.ServerDirectoryPath)]
        [Required]
        public string PreviousDirectory { get; set; }

        [DisplayName("Current directory")]
        [Description("The \"to\" directory containing the final state of the files and subdirectories.")]
        [ScriptAlias("To")]
        [FieldEditMode(FieldEditMode.ServerDirectoryPath)]
        [Required]
        public string CurrentDirectory { get; set; }

        /// <summary>
        /// As a plain bool, this is false whenever the script omits it.
        /// </summary>
        [DisplayName("Include unchanged")]
        [Description("Whether to include unchanged files and directories in report.")]
        [ScriptAlias("IncludeUnchanged")]
        public bool IncludeUnchanged { get; set; }

        /// <summary>
        /// The description reads as comparing the From directory to the To directory, taking both
        /// values straight from the configuration.
        /// </summary>
        protected override ExtendedRichDescription GetDescription(IOperationConfiguration config)
        {
            return new ExtendedRichDescription(
                new RichDescription("Attach Directory Comparison Report"),
                new RichDescription(
                    "comparing ",
                    new DirectoryHilite(config[nameof(PreviousDirectory)]),
                    " to ",
                    new DirectoryHilite(config[nameof(CurrentDirectory)])
                )
            );
        }
    }
}
