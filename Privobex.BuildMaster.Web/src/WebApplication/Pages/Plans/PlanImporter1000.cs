/*
 * Lets a user enter a plan id, press Import to load that plan's script from
 * BuildMaster49.ImportDeploymentPlan into a large editable box, then press Save to store the box's
 * text as that plan's OtterScript. Each handler reads the id box on its own postback, so nothing
 * else ties Save to the earlier import.
 */
using System.Text;
using System.Web.UI;
using System.Web.UI.WebControls;
using Privobex.BuildMaster.Data;
using Privobex.BuildMaster.Web.WebApplication.Pages.Applications;
using Privobex.Web;
using Privobex.Web.Controls;
using Privobex.Web.Controls.ButtonLinks;
using Privobex.Web.Controls.SimpleHtml;
using Privobex.Web.PageFree;

namespace Privobex.BuildMaster.Web.WebApplication.Pages.Plans
{
    [PageTitle("Import Plan 1000")]
    [CanonicalUrl("/plans/import1000")]
    internal sealed class PlanImporter1000 : ApplicationPageBase
    {
        protected override void CreateChildControls()
        {
            var txtPlanId = new ValidatingTextBox();
            var txtOutputPlan = new ValidatingTextBox
            {
                TextMode = TextBoxMode.MultiLine,
                Width = Unit.Percentage(100),
                Rows = 40
            };

            var importButton = new PostBackButtonLink() { InnerText = "Import" };
            importButton.Click += (s, e) =>
                {
                    // int.Parse throws on a blank or non-numeric id; a null plan leaves the box
                    // without a script.
                    var plan = BuildMaster49.ImportDeploymentPlan(int.Parse(txtPlanId.Text));
                    txtOutputPlan.Text = plan?.Script;
                };

            var saveButton = new PostBackButtonLink { InnerText = "Save" };
            saveButton.Click += (s, e) =>
                {
                    // UTF8Encoding(false) writes no byte-order mark before the text.
                    var bytes = new UTF8Encoding(false).GetBytes(txtOutputPlan.Text);
                    // The id is parsed again here, so changing it after Import saves the text to a
                    // different plan.
                    StoredProcs.Plans_SetOtterScript(int.Parse(txtPlanId.Text), bytes).Execute();
                };

            this.MainContent.Add(
                txtPlanId,
                importButton,
                new Div(txtOutputPlan),
                saveButton
            );
        }
    }
}
