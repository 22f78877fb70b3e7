/*
 * Provides a modal editor for the OtterScript of one deployment plan, chosen by the
 * DeploymentPlanId query argument. CreateChildControls loads the plan, decodes its stored UTF-8
 * bytes into a code text box, and wires a Save button that compiles the edited text. Compiler
 * messages are shown in an initially hidden info box and stop the save; otherwise the bytes are
 * stored and the modal closes.
 */
using System;
using System.IO;
using System.Linq;
using Privobex.BuildMaster.Data;
using Privobex.Data;
using Privobex.ExecutionEngine;
using Privobex.ExecutionEngine.Parser;
using Privobex.Web.Controls;
using Privobex.Web.Controls.ButtonLinks;
using Privobex.Web.Controls.Layout;
using Privobex.Web.Controls.SimpleHtml;
using Privobex.Web.PageFree;

namespace Privobex.BuildMaster.Web.WebApplication.Pages.Plans
{
    [ModalPage(MinimumHeight = 600, MinimumWidth = 750)]
    [PageTitle("Edit Deployment Plan OtterScript")]
    [CanonicalUrl("/plans/edit-ottersript")]
    internal sealed class EditOtterScriptPage : BuildMasterPage
    {
        /// <summary>
        /// Puts the id in the query string under the same name as the bound DeploymentPlanId
        /// property.
        /// </summary>
        public static string BuildUrl(int deploymentPlanId)
        {
            return BuildBaseUrl<EditOtterScriptPage>(Arg("DeploymentPlanId", deploymentPlanId));
        }

        [Privobex.Web.HttpArgs.QueryStringArgument]
        public int DeploymentPlanId { get; set; }

        protected override void CreateChildControls()
        {
            // FirstOrDefault yields null when no plan has this id, and the page then throws
            // instead of rendering an empty editor.
            var plan = DB.Plans_GetDeploymentPlan(this.DeploymentPlanId).DeploymentPlans.FirstOrDefault();
            if (plan == null)
            {
                throw new InvalidOperationException("Plan does not exist.");
            }

            var txtScript = new CodeTextBox
            {
                Text = PrivobexLib.UTF8Encoding.GetString(plan.OtterScript_Bytes),
                Width = 700,
                Rows = 40
            };
            var ctlErrorBox = new InfoBox { Visible = false };

            var btnSavePlan = new PostBackButtonLink
            {
                InnerText = "Save Deployment Plan"
            };
            btnSavePlan.Click +=
                (s, e) =>
                {
                    var bscript = PrivobexLib.UTF8Encoding.GetBytes(txtScript.Text);
                    // Compilation runs only while the error box is hidden; if it is already
                    // visible when Save is clicked, the check is skipped and the text is saved as
                    // it stands.
                    if (!ctlErrorBox.Visible)
                    {
                        ScriptErrorInfo[] errors;
                        using (var mem = new MemoryStream(bscript ?? new byte[0], false))
                        {
                            errors = Privobex.ExecutionEngine.Parser.Compiler.Compile(mem).Errors.ToArray();
                        }

                        // Any message blocks the save, warnings included: one warning and no
                        // errors gives a Warning box, while a single error-level message among
                        // warnings gives an Error box.
                        if (errors.Length > 0)
                        {
                            ctlErrorBox.Visible = true;
                            ctlErrorBox.BoxType = errors.Any(m => m.Level == ScriptErrorLevel.Error) ? InfoBoxType.Error : InfoBoxType.Warning;

                            ctlErrorBox.Controls.Add(
                                new Ul(errors.Select(m => new Li(m.ToString())))
                            );
                            return;
                        }
                    }

                    DB.Plans_SetOtterScript(DeploymentPlanId, bscript);
                    this.CloseModalWindow();
                };

            this.MainContent.Add(
                ctlErrorBox,
                new Div(txtScript),
                new ActionButtonContainer(btnSavePlan, new CloseModalButtonLink())
            );
        }
    }
}
