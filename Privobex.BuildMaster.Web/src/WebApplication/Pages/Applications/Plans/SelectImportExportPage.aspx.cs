/*
 * Shows a modal offering two things for one application environment's deployment plan: a link to
 * the import page and a link to the export handler, each with a description naming the
 * environment. A jQuery snippet makes each whole item box follow its anchor's href when clicked.
 * The page also exposes its EnvironmentId through IScopedByEnvironment.
 */
using System;
using System.Linq;
using Privobex.BuildMaster.Data;
using Privobex.BuildMaster.Web.Controls;
using Privobex.BuildMaster.Web.WebApplication.PageFree;
using Privobex.BuildMaster.Web.WebApplication.Pages.Applications.Plans;
using Privobex.BuildMaster.Web.WebApplication.SimpleHandlers;
using Privobex.Web.ClientResources;
using Privobex.Web.Controls;
using Privobex.Web.Controls.ButtonLinks;
using static Privobex.Web.Controls.RenderDelegator;
using Privobex.Web.Controls.SimpleHtml;
using Privobex.Web.HttpArgs;
using Privobex.Web.PageFree;

namespace Privobex.BuildMaster.Web.WebApplication.Pages.Applications.Plans
{
    [ApplicationCanonicalUrl("/plans/select-import-export")]
    [Tag("deployment-plans")]
    [PageTitle("Import or Export Deployment Plan")]
    [ModalPage]
    [Privobex.BuildMaster.Web.Security.SecuredTaskRequired(Privobex.BuildMaster.Web.Security.SecuredTask.ManageDeploymentPlans)]
    internal sealed class SelectImportExportPage : ApplicationPageBase, Privobex.BuildMaster.Web.Security.IScopedByEnvironment
    {
        /// <summary>
        /// Required query argument naming the environment whose plan is imported or exported.
        /// </summary>
        [QueryStringArgument]
        public int EnvironmentId { get; set; }

        /// <summary>
        /// Explicit interface member returning the required id as a nullable value; here it always
        /// has a value.
        /// </summary>
        int? Privobex.BuildMaster.Web.Security.IScopedByEnvironment.EnvironmentId
        {
            get { return this.EnvironmentId; }
        }

        public static string BuildUrl(int applicationId, int environmentId)
        {
            return BuildBaseUrl<SelectImportExportPage>(applicationId, Arg("EnvironmentId", environmentId));
        }

        protected override void CreateChildControls()
        {
            // Only the environment's name is used, for the two descriptions. First() throws when
            // no row comes back for the id.
            var environment = StoredProcs.Environments_GetEnvironment(this.EnvironmentId).Execute().Environments_Extended.First();

            MainContent.Add(
                new Div(
                    new Div(new A { Href = ImportPlanPage.BuildUrl(this.ApplicationId, this.EnvironmentId), InnerText = "Import a Deployment Plan" }) { Class = "bmItemPickList-title" },
                    new Div("Import a deployment plan from a .bmxplan file and replace the existing deployment plan for the " + environment.Environment_Name + " environment.") { Class = "bmItemPickList-desc" }
                    ) { Class = "bmItemPickList-item" },
                new Div(
                    new Div(new A { Href = ExportPlanHandler.BuildUrl(this.ApplicationId, this.EnvironmentId), InnerText = "Export a Deployment Plan" }) { Class = "bmItemPickList-title" },
                    new Div("Export this application's deployment plan for the " + environment.Environment_Name + " environment to a .bmxplan file to be imported at a later time or by another system.") { Class = "bmItemPickList-desc" }
                    ) { Class = "bmItemPickList-item" },
                new RenderJQueryDocReadyDelegator(writer =>
                {
                    // Clicking anywhere in an item box navigates to the href of the anchor inside
                    // it, so the whole box acts as the link.
                    writer.WriteLine("$('div.bmItemPickList-item').click(function(){");
                    writer.WriteLine("window.location=$(this).find('a').attr('href');");
                    writer.WriteLine("});");
                }),
                new ActionButtonContainer(new CloseModalButtonLink())
                );
        }

        /// <summary>
        /// This page asks for the jq171 client resource version.
        /// </summary>
        public override ResourceVersion TargetClientResourceVersion
        {
            get { return PrivobexLibCR.Versions.jq171; }
        }
    }
}
