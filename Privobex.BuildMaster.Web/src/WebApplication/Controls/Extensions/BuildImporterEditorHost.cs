/*
 * Hosts the editor for a build importer whose type comes from a template, and hands the built
 * importer back to the caller instead of saving it. Initialize checks the template, keeps it, and
 * starts a blank editor for the template's importer type. CreateImporterFromEditor then builds the
 * importer from the editor, filling the server, deployable name and configurer from the template
 * wherever the editor left them unset. The template also supplies the editor context, so
 * Initialize must run before the editor is built or used.
 */
using System;
using System.Linq;
using System.Web;
using System.Web.UI;
using System.Web.UI.WebControls;
using Privobex.BuildMaster.Extensibility.BuildImporters;
using Privobex.BuildMaster.Web.Controls.Extensions;
using Privobex.BuildMaster.Web.Controls.Extensions.BuildImporters;
using Privobex.BuildMaster.Web.Controls.Extensions.Internal;

namespace Privobex.BuildMaster.Web.WebApplication.Controls.Extensions
{
    /// <summary>
    /// Hosts a BuildImporter editor.
    /// </summary>
    internal sealed class BuildImporterEditorHost : ExtensionEditorHostBase<BuildImporterBase>
    {
        private int applicationId;
        private BuildImporterTemplateBase template;

        protected override string FriendlyExtensionComponentName => "Build Importer";

        #region Methods

        /// <summary>
        /// Stores the template before calling InitializeNew, because CreateEditorContext and
        /// CreateExtensionFromExtensionEditor both read it later.
        /// </summary>
        public void Initialize(BuildImporterTemplateBase template, int applicationId)
        {
            if (template == null)
                throw new ArgumentNullException("template");
            // IsSubclassOf is false for BuildImporterBase itself, so the abstract base type is
            // rejected along with unrelated types.
            if (!template.BuildImporterType.IsSubclassOf(typeof(BuildImporterBase)))
                throw new ArgumentException("The BuildImporterType property of the build importer template must inherit from BuildImporterBase.");

            this.applicationId = applicationId;
            this.template = template;
            this.InitializeNew(template.BuildImporterType);
        }
        /// <summary>
        /// Values set in the editor win, and the template only fills gaps. For example, if the
        /// editor leaves ServerId null and the template's ServerId is 5, the importer gets 5; an
        /// empty DeployableName likewise takes the template's name.
        /// </summary>
        protected override BuildImporterBase CreateExtensionFromExtensionEditor()
        {
            var importer = base.CreateExtensionFromExtensionEditor();
            if (!importer.ServerId.HasValue)
                importer.ServerId = template.ServerId;

            if (string.IsNullOrEmpty(importer.DeployableName))
                importer.DeployableName = template.DeployableName;

            if (!importer.ExtensionConfigurerId.HasValue)
                importer.ExtensionConfigurerId = this.template.ExtensionConfigurerId;

            return importer;
        }

        #endregion

        #region UI Members

        /// <summary>
        /// Re-exposes the base host's button publicly so callers can wire its click to their own
        /// import logic.
        /// </summary>
        public Button SaveButton => base.SaveButton;

        public BuildImporterBase CreateImporterFromEditor()
        {
            return this.CreateExtensionFromExtensionEditor();
        }
        protected override void CreateChildControls()
        {
            this.SaveButton.Text = "Import Build";
            this.Controls.Add(this.ExtensionEditor);
        }
        /// <summary>
        /// Persists nothing, so a save through the base host stores no importer; callers use
        /// CreateImporterFromEditor instead.
        /// </summary>
        protected override void SaveExtension()
        {

        }
        protected override ExtensionEditorContext CreateEditorContext()
        {
            return new BuildImporterEditorContext(template);
        }

        #endregion
    }
}
