/*
 * Hosts an editor for a workflow's build importer template in a modal page. It runs in edit mode
 * when no importer type is given and in create mode otherwise. Edit mode reads the stored template
 * XML and, if there is none, redirects to the page for choosing a new importer. Create mode takes
 * the template type from the importer's BuildImporterPropertiesAttribute. Both modes initialize
 * the same host control, take the page title from the extension's assembly name, and close the
 * modal once the extension is saved.
 */
using System;
using System.Linq;
using System.Web.UI.WebControls;
using Privobex.BuildMaster.Extensibility.BuildImporters;
using Privobex.BuildMaster.Web.Controls.Extensions;
using Privobex.BuildMaster.Web.Controls.Extensions.Internal;
using Privobex.BuildMaster.Web.Security;
using Privobex.BuildMaster.Web.WebApplication.Controls;
using Privobex.BuildMaster.Data;
using Privobex.Web.Controls;
using Privobex.Web.Controls.SimpleHtml;
using Privobex.Web.HttpArgs;
using Privobex.Web.PageFree;
using Privobex.BuildMaster.Web.Controls;
using Privobex.Web.Controls.ButtonLinks;

namespace Privobex.BuildMaster.Web.WebApplication.Pages.Workflows
{
    [CanonicalUrl("/workflows/build-templates/edit")]
    [SecuredTaskRequired(SecuredTask.WorkflowsConfigure)]
    [Tag("workflows")]
    [ModalPage(Width = 650, Height = 400)]
    internal sealed class CreateOrEditBuildImporterTemplatePage : WorkflowsPageBase
    {
        /// <summary>
        /// Optional query argument whose presence chooses create mode over edit mode.
        /// </summary>
        [QualifiedTypeQueryStringArgument(IsOptional=true)]
        public Type BuildImporterType { get; set; }

        public static string BuildUrl(int workflowId)
        {
            return BuildBaseUrl<CreateOrEditBuildImporterTemplatePage>(Arg("WorkflowId", workflowId));
        }

        /// <summary>
        /// Adds the importer type to the query so that the page opens in create mode.
        /// </summary>
        public static string BuildUrl(int workflowId, Type buildImporterType)
        {
            return BuildBaseUrl<CreateOrEditBuildImporterTemplatePage>(Arg("WorkflowId", workflowId), Arg("BuildImporterType", buildImporterType));
        }

        protected override void CreateChildControls()
        {
            var host = new BuildImporterTemplateEditorHost { WorkflowId = this.WorkflowId };
            if (this.BuildImporterType == null)
            {
                var workflow = StoredProcs
                    .Workflows_GetWorkflow(this.WorkflowId)
                    .Execute();
                // Single() throws unless exactly one workflow row is returned.
                var extendedInfo = workflow.Workflows_Extended.Single();
                var xml = extendedInfo.BuildImporterTemplate_Configuration;
                // A null or empty configuration leaves nothing to edit, so the user is sent to
                // pick an importer instead.
                if (string.IsNullOrEmpty(xml))
                {
                    this.Response.Redirect(SelectNewBuildImporterTemplatePage.BuildUrl(this.WorkflowId.Value, null));
                }
                else
                {
                    host.Initialize(this.WorkflowId.Value, xml);
                }
                this.Title = "Edit ";
            }
            else
            {
                // The importer type has to carry BuildImporterPropertiesAttribute, whose
                // TemplateType is used to initialize the host instead of stored XML.
                var templateType = this.BuildImporterType.GetCustomAttribute<BuildImporterPropertiesAttribute>().TemplateType;
                host.Initialize(this.WorkflowId.Value, templateType);
                this.Title = "Create ";
            }

            // Must run after either branch has initialized the host, because the title suffix
            // comes from host.ExtensionType.
            this.Title += host.ExtensionType.Assembly.GetName().Name + " Build Importer Template";
            this.MainContent.Add(host);

            host.ExtensionSaved += (_s, _e) => this.CloseModalWindow();
        }
    }
}
