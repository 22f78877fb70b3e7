/*
 * Immutable bundle of values handed to a build importer template editor: the pipeline id, the
 * server picker, an optional extension configurer id and the deployable name.
 */
using Privobex.BuildMaster.Web.Controls.Extensions.Internal;

namespace Privobex.BuildMaster.Web.Controls.Extensions.BuildImporters
{
    [UndisclosedAttribute]
    public sealed class BuildImporterTemplateEditorContext : ExtensionEditorContext
    {
        /// <summary>
        /// Stores each argument unchanged; null is accepted for the configurer id.
        /// </summary>
        public BuildImporterTemplateEditorContext(int pipelineId, ActionServerPicker serverPicker, int? extensionConfigurerId, string deployableName)
        {
            this.PipelineId = pipelineId;
            this.ServerPicker = serverPicker;
            this.ExtensionConfigurerId = extensionConfigurerId;
            this.DeployableName = deployableName;
        }

        public int PipelineId { get; private set; }
        public ActionServerPicker ServerPicker { get; private set; }
        public int? ExtensionConfigurerId { get; private set; }
        public string DeployableName { get; private set; }
    }
}
