using Privobex.Documentation;
using Privobex.Serialization;

namespace Privobex.BuildMaster.Extensibility.Actions.Artifacts
{
    /// <summary>
    /// Action of the older plans that stores the files of its source directory as a build artifact.
    /// </summary>
    [ActionProperties("Create Build Artifact", "Stores the files of a directory as an artifact of the build.", Category = "Artifacts")]
    public sealed class CreateArtifactAction : AgentBasedActionBase
    {
        /// <summary>
        /// The artifact's name; it may hold variables such as %RELNO%.
        /// </summary>
        [Persistent]
        public string FileName { get; set; }

        public override string ToString() => "Create artifact " + this.FileName + ".";

        /// <summary>
        /// The plan shows the action's name and its settings.
        /// </summary>
        public override ExtendedRichDescription GetActionDescription() => new(base.GetActionDescription().ShortDescription, new RichDescription(this.ToString()));
    }
}
