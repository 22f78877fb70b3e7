/*
 * Builds the modal used when automatic activation fails. It shows the raw license key and this
 * machine's UID as read-only inputs for copying, and takes the returned activation code in a text
 * box. The Save postback passes that text to LicensingInformation.SetActivationCode. If the call
 * returns, the modal closes; if it throws, the page renders again with the hidden error box made
 * visible. Like the other licensing pages, it needs no valid license but does require the
 * ManageSecurity task.
 */
using Privobex.BuildMaster.Licensing;
using Privobex.BuildMaster.Web.Controls;
using Privobex.Licensing;
using Privobex.Web.Controls;
using Privobex.Web.Controls.ButtonLinks;
using Privobex.Web.Controls.Layout;
using Privobex.Web.Controls.SimpleHtml;
using Privobex.Web.PageFree;
using ActionButtonContainer = Privobex.Web.Controls.Layout.ActionButtonContainer;
using ValidatingTextBox = Privobex.Web.Controls.ValidatingTextBox;
using StyledTable = Privobex.Web.Controls.StyledTable;

using InfoBox = Privobex.Web.Controls.InfoBox;
namespace Privobex.BuildMaster.Web.WebApplication.Pages.Administration.Licensing
{
    /// <summary>
    /// Fallback for when automatic activation fails: the user copies the key and machine UID to the
    /// vendor site and pastes back the code it returns.
    /// </summary>
    [Privobex.Licensing.LicenseNotRequired]
    [Privobex.Web.PageFree.PageTitle("Manual Activation Required")]
    [Privobex.Security.SecuredTaskRequired(Privobex.Security.BuildMasterSecuredTask.ManageSecurity)]
    [Privobex.Web.PageFree.ModalPage(MinimumWidth = 660, MinimumHeight = 500)]
    [Privobex.Web.PageFree.CanonicalUrl("/administration/licensing/manual-activation")]
    internal sealed class ManualActivationPage : BuildMasterSimplePage
    {
        /// <summary>
        /// AutoActivatePage passes this URL to its browser script as manualUrl, the page to fall
        /// back to when automatic activation fails.
        /// </summary>
        public static string BuildUrl()
        {
            return Privobex.Web.HttpArgs.HttpArgumentProvider.BuildUrl<ManualActivationPage>();
        }

        /// <summary>
        /// The Save handler captures the local text box and error box, so both are created here
        /// before the handler is attached.
        /// </summary>
        protected override void CreateChildControls()
        {
            // Required makes an empty code fail validation, and the multi-line box of four
            // 400-pixel rows leaves room for a pasted code.
            var txtActivationCode = new ValidatingTextBox
            {
                Required = true,
                DefaultText = "Paste activation code here.",
                TextMode = System.Web.UI.WebControls.TextBoxMode.MultiLine,
                Rows = 4,
                Width = System.Web.UI.WebControls.Unit.Pixel(400)
            };

            // Hidden until a save fails, then shown above the steps.
            var ctlInvalidCode = InfoBox.Error(
                new P("The activation code does not appear to be valid. If you are sure this is a valid code, please contact Privobex support.")
            );
            ctlInvalidCode.Visible = false;

            var btnSave = new PostBackButtonLink { InnerText = "Save" };
            // SetActivationCode throwing is taken as an invalid code; the dialog stays open with
            // the error shown so the user can paste again.
            btnSave.Click += (s, e) =>
            {
                // The try covers closing the window as well, so an exception from CloseModalWindow
                // also shows the invalid-code message.
                try
                {
                    // The pasted text goes in exactly as typed, with no trimming, unlike the
                    // license key page.
                    LicensingInformation.SetActivationCode(txtActivationCode.Text);
                    // Reached only when SetActivationCode returned without throwing.
                    this.CloseModalWindow();
                }
                catch
                {
                    // Set during the same postback, so the error shows in the response to that
                    // Save.
                    ctlInvalidCode.Visible = true;
                }
            };

            // The error box comes first, then the notice, the five-step table and the buttons. In
            // steps 2 and 3 the key and UID are written as literal input HTML, with
            // HtmlAttributeEncode keeping quotes or angle brackets inside the value attribute.
            // Each input is read-only and selects its whole text on click for copying.
            this.MainContent.Add(
                ctlInvalidCode,
                InfoBox.Info(
                    new P("There was a problem with automatic activation. Please follow the steps below to activate BuildMaster manually.")
                ),
                new StyledTable(
                    new StyledTableRow(
                        new StyledTableCell(new B("Step 1")) { Width = 70 },
                        new StyledTableCell(
                            "Log in to ",
                            new A("my.vendor.example") { Href = "https://my.vendor.example/?utm_source=BuildMaster&utm_medium=product&utm_content=activation&utm_campaign=BuildMaster6", Target = "_blank" },
                            " and click the Manually Activate License Key button."
                        )
                    ),
                    new StyledTableRow(
                        new B("Step 2"),
                        new StyledTableCell(
                            new P("Paste this license key into the license key field:"),
                            new Div(
                                new System.Web.UI.LiteralControl(string.Format("<input type=\"text\" style=\"width:300px;font-size:11px;\" value=\"{0}\" readonly=\"readonly\" onclick=\"$(this).select();\" />", System.Web.HttpUtility.HtmlAttributeEncode(LicensingInformation.Current.RawLicenseKey)))
                            )
                        )
                    ),
                    new StyledTableRow(
                        new B("Step 3"),
                        new StyledTableCell(
                            new P("Paste this machine UID into the machine UID field:"),
                            new Div(
                                new System.Web.UI.LiteralControl(string.Format("<input type=\"text\" style=\"width:300px;font-size:11px;\" value=\"{0}\" readonly=\"readonly\" onclick=\"$(this).select();\" />", System.Web.HttpUtility.HtmlAttributeEncode(LicenseValidator.MachineUID)))
                            )
                        )
                    ),
                    new StyledTableRow(
                        new B("Step 4"),
                        new StyledTableCell(
                            new P("Click the Get Activation Code button and paste the resulting code here:"),
                            new Div(txtActivationCode)
                        )
                    ),
                    new StyledTableRow(
                        new B("Step 5"),
                        new StyledTableCell(
                            new P("Click the Save button to close this dialog.")
                        )
                    )
                ),
                new ActionButtonContainer(
                        btnSave,
                        new CloseModalButtonLink()
                )
            );
        }
    }
}
