/*
 * Base for build importer template editors; SetEditContext copies the pipeline id, server picker,
 * extension configurer id and deployable name out of a BuildImporterTemplateEditorContext so
 * derived editors can read them.
 */
using System.Web.UI;
using Privobex.BuildMaster.Data;
using Privobex.BuildMaster.Extensibility;
using Privobex.BuildMaster.Extensibility.BuildImporters;
using Privobex.BuildMaster.Web.Controls.Extensions.Internal;
using Privobex.Web.Controls;
using Privobex.Web.Controls.SimpleHtml;

namespace Privobex.BuildMaster.Web.Controls.Extensions.BuildImporters
{
    public abstract class BuildImporterTemplateEditorBase : ExtensionEditorBase<BuildImporterTemplateBase>
    {
        private int? extensionConfigurerId;

        protected BuildImporterTemplateEditorBase()
        {
        }

        /// <summary>
        /// Defaults to no server picker; derived editors override this to show one.
        /// </summary>
        public virtual bool DisplayServerPicker
        {
            get { return false; }
        }
        /// <summary>
        /// Defaults to showing the extension configurer picker.
        /// </summary>
        public virtual bool DisplayExtensionConfigurerPicker
        {
            get { return true; }
        }

        /// <summary>
        /// Holds the context's PipelineId under this name.
        /// </summary>
        protected int WorkflowId { get; private set; }
        protected ActionServerPicker ServerPicker { get; private set; }

        public string DeployableName { get; private set; }

        internal override void SetEditContext(ExtensionEditorContext _context)
        {
            // Throws InvalidCastException if given another context type.
            var context = (BuildImporterTemplateEditorContext)_context;
            this.WorkflowId = context.PipelineId;
            this.ServerPicker = context.ServerPicker;
            this.extensionConfigurerId = context.ExtensionConfigurerId;
            this.DeployableName = context.DeployableName;
        }
    }
}
