/*
 * Lets a user import a deployable from another application into the current one, as far as the
 * license allows. When the license does not allow unlimited imports and imported deployables
 * already exist, only a notice is shown and every import control is hidden. Otherwise, choosing an
 * application posts back and refills the deployable list from that application. The import button
 * then records the selected deployable against the current application and closes the modal. A
 * separate static handler writes an application's deployables as HTML option elements.
 */
using System;
using System.Linq;
using System.Web;
using System.Web.UI;
using Privobex.BuildMaster.Web.Controls;
using Privobex.BuildMaster.Web.WebApplication.Controls.CoreLayout;
using Privobex.BuildMaster.Web.WebApplication.PageFree;
using Privobex.Web.Controls.ButtonLinks;
using Privobex.Web.Controls.SimpleHtml;
using Privobex.Web.PageFree;
using Privobex.Web.Handlers;
using Privobex.Web.Controls;
using Privobex.Web.ClientResources;

namespace Privobex.BuildMaster.Web.WebApplication.Pages.Applications.Deployables
{
    [Tag("imported-deployables")]
    [ApplicationCanonicalUrl("/deployables/import")]
    [Tag("deployables")]
    [SecuredTaskRequired(Privobex.BuildMaster.Web.Security.SecuredTask.ManageDeployables)]
    [ModalPage]
    [PageTitle("Import Deployable")]

    internal sealed class ImportDeployableModalPage : ApplicationPageBase
    {
        public override PrimaryApplicationNavigationCategory? ApplicationNavigationCategory
        {
            get { return null; }
        }
        public override ResourceVersion TargetClientResourceVersion
        {
            get { return PrivobexLibCR.Versions.jq171; }
        }

        public static string BuildUrl(int applicationId)
        {
            return BuildBaseUrl<ImportDeployableModalPage>(applicationId);
        }

        protected override void CreateChildControls()
        {
            // True when the license flag is exactly true, or when the query with a null argument
            // finds no imported deployables; a null flag counts as not unlimited.
            bool allowMultipleDeployables = Licensing.LicensingInformation.Instance.DeployablesImportedUnlimited == true
                || !Data.StoredProcs.Applications_GetImportedDeployables(null).Execute().Any();

            var ddlDeployables = new ComboSelect
            {
                ID = "ddlDeployables"
            };

            // Leaves out the current application; AutoPostBack makes each choice run the handler
            // below.
            var ddlApplications = new Privobex.BuildMaster.Web.Controls.ApplicationPicker
            {
                ID = "ddlApplications",
                Filter = a => a.Application_Id != this.ApplicationId,
                AutoPostBack = true
            };
            ddlApplications.SelectedIndexChanged += (s, e) =>
            {
                // An empty or non-numeric selection parses to null, and the deployable list is
                // then left unchanged.
                int? applicationId = Util.Int.ParseN(ddlApplications.SelectedValue);
                if (applicationId != null)
                {
                    // Cleared first so that switching applications does not mix in the previous
                    // application's deployables.
                    ddlDeployables.Items.Clear();
                    ddlDeployables.Items.AddRange(
                        Data.StoredProcs.Applications_GetDeployables(applicationId).Execute()
                        .Select(d => new System.Web.UI.WebControls.ListItem(d.Deployable_Name, d.Deployable_Id.ToString())).ToArray()
                        );
                }
            };

            var deployablesGroup = new FormFieldGroup(
                "Deployable",
                "Select the deployable to import.",
                false,
                new StandardFormField(
                    "Deployable:",
                    ddlDeployables
                )
            )
            {
                Visible = allowMultipleDeployables,
                ID = "ctlDeployablesGroup"
            };

            var btnImport = new PostBackButtonLink
            {
                ID = "btnImport",
                InnerText = "Import Deployable",
                Visible = allowMultipleDeployables
            };

            // When no deployable is selected, nothing is written and the modal stays open.
            btnImport.Click += (s, e) =>
            {
                int? deployableId = Util.Int.ParseN(ddlDeployables.SelectedValue);
                if (deployableId != null)
                {
                    // Records the selected deployable as imported into the current application,
                    // then closes the modal with true.
                    Data.StoredProcs.Applications_AddImportedDeployable(deployableId, this.ApplicationId).ExecuteNonQuery();
                    this.CloseModalWindow(true);
                }
            };

            this.MainContent.Add(
                new InfoBox
                {
                    BoxType = InfoBox.InfoBoxTypes.NotEnoughLicenses,
                    Controls = { new LiteralControl("The current license does not permit more than one imported deployable.") },
                    Visible = !allowMultipleDeployables
                },
                new FormFieldGroup(
                    "Application",
                    "The application to import the deployable from.",
                    false,
                    new StandardFormField(
                        "Application:",
                        ddlApplications
                    )
                )
                {
                    Visible = allowMultipleDeployables
                },
                deployablesGroup,
                new ActionButtonContainer(
                    btnImport,
                    new CloseModalButtonLink()
                )
            );
        }

		/// <summary>
		/// Writes one option element per deployable of the application given in the applicationId2
		/// query value, with the id as value and the name as text.
		/// </summary>
		[WriteExceptionsAsText]
		private static void GetApplicationDeployables(HttpContext context)
		{
			int? applicationId = Util.Int.ParseN(context.Request.QueryString["applicationId2"]);
			// A missing or non-numeric value raises ArgumentException before any query runs.
			if (applicationId == null)
				throw new ArgumentException("Invalid application ID.");

			var deployables = Data.StoredProcs.Applications_GetDeployables(applicationId).Execute();

			context.Response.ContentType = "text/html";
			var output = context.Response.Output;

			foreach (var dep in deployables)
			{
				output.Write("<option value=\"");
				output.Write(dep.Deployable_Id);
				output.Write("\">");
				// Names are HTML-encoded, while ids are integers and are written as they are.
				output.Write(HttpUtility.HtmlEncode(dep.Deployable_Name));
				output.Write("</option>");
			}
		}
	}
}
