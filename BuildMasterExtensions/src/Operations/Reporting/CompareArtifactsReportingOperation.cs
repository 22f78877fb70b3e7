/*
 * Declares an obsolete, undisclosed artifact comparison report operation with two required
 * properties. Running it uses the inherited ReportingOperationBase.ExecuteAsync, so this class
 * adds only script properties and the text that describes them.
 */
using System;
using System.ComponentModel;
using Privobex.BuildMaster.Extensibility.Operations;
using Privobex.Documentation;
using Privobex.ExecutionEngine;
using Privobex.Extensibility;
using Privobex.Extensibility.Operations;

namespace Privobex.BuildMaster.Extensibility.Operations.Reporting
{
    [Obsolete("Artifact comparison is no longer supported.")]
    [Undisclosed]
    [DisplayName("Artifact Comparison Report")]
    [Description("Compares the contents of two artifacts and generates a diff report.")]
    [ScriptAlias("Compare-Artifacts")]
    [Tag("reports")]
    [ScriptNamespace("Reports", PreferUnqualified = true)]
    public sealed class CompareArtifactsReportingOperation : ReportingOperationBase
    {
        [Required]
        [ScriptAlias("Scope")]
        public string Scope { get; set; }
        [Required]
        [ScriptAlias("Artifact")]
        [DisplayName("Artifact name")]
        public string ArtifactName { get; set; }

        protected override ExtendedRichDescription GetDescription(IOperationConfiguration config)
        {
            return new ExtendedRichDescription(
                new RichDescription("Attach Artifact Comparison Report"),
                new RichDescription(
                    "comparing ",
                    new Hilite(config[nameof(ArtifactName)]),
                    " to the artifact for ",
                    new Hilite((config[nameof(Scope)].ToString() == "Release") ? "the previous deployed release" : "the previous build")
                )
            );
        }
    }
}
