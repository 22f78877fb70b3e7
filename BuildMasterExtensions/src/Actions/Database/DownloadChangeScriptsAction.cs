using Privobex.Documentation;
using Privobex.Serialization;

namespace Privobex.BuildMaster.Extensibility.Actions.Database
{
    /// <summary>
    /// Action of the older plans that saves change scripts as files in its target directory.
    /// </summary>
    [ActionProperties("Download Change Scripts", "Saves the change scripts of the application as files in a directory.", Category = "Database")]
    public sealed class DownloadChangeScriptsAction : AgentBasedActionBase
    {
        /// <summary>
        /// Whether all of the application's change scripts are saved, rather than only those of the release.
        /// </summary>
        [Persistent]
        public bool AllScripts { get; set; }

        public override string ToString() => this.AllScripts ? "Save all change scripts." : "Save the release's change scripts.";

        /// <summary>
        /// The plan shows the action's name and its settings.
        /// </summary>
        public override ExtendedRichDescription GetActionDescription() => new(base.GetActionDescription().ShortDescription, new RichDescription(this.ToString()));
    }
}
