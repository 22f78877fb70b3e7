/*
 * Shows and changes the CEIP enrollment setting kept in BuildMasterConfig.Diagnostics.CeipEnabled.
 * A value of 1 means enrolled, -1 means not enrolled with the notice hidden, and any other value
 * is shown as not enrolled with an opt-in notice on the home page. The page renders a tab strip
 * shared with the error log page, an info box describing the current state, a drop-down of the
 * three choices and a save button. Saving writes the value, flags both the service and the web
 * site for restart, and redirects back here so the page is rebuilt from the new setting.
 */
using System.Web;
using System.Web.UI;
using System.Web.UI.WebControls;
using Privobex.BuildMaster.Data;
using Privobex.BuildMaster.Web.Controls;
using Privobex.BuildMaster.Web.WebApplication.Controls;
using Privobex.Web.Controls;
using Privobex.Web.Controls.Layout;
using Privobex.Web.Controls.ButtonLinks;
using Privobex.Web.Controls.SimpleHtml;
using Privobex.Web.HttpArgs;
using Privobex.Web.PageFree;
using Privobex.Security;
using ActionButtonContainer = Privobex.Web.Controls.Layout.ActionButtonContainer;
using InfoBox = Privobex.Web.Controls.InfoBox;

namespace Privobex.BuildMaster.Web.WebApplication.Pages.Administration.ErrorLogs
{
    [PageTitle("Customer Experience & Improvement Program")]
    [CanonicalUrl("/administration/ceip")]
    [SecuredTaskRequired(Web.Security.SecuredTask.ManageServerConfiguration)]
    internal sealed class CeipPage : BuildMasterSimplePage
    {
        public static string BuildUrl()
        {
            return HttpArgumentProvider.BuildUrl<CeipPage>();
        }

        protected override void CreateChildControls()
        {
            // The option values are the CeipEnabled integers as strings. This lets the current
            // setting be selected through its ToString form and the chosen value be read back with
            // int.Parse.
            var ddlCeip = new SelectList
            (
                new SelectListItem("Disabled (show opt-in notification on homepage)", "0"),
                new SelectListItem("Disabled (hide opt-in notification, no data collected)", "-1"),
                new SelectListItem("Enabled (data collected)", "1")
            );
            ddlCeip.SelectedValue = Privobex.BuildMaster.BuildMasterConfig.Diagnostics.CeipEnabled.ToString();

            var btnSave = new PostBackButtonLink(
                "Save CEIP Enrollment Setting",
                () =>
                {
                    // The restart flags are set because, as the info box notes, a changed setting
                    // only takes effect after the web site and service restart.
                    BuildMasterConfig.Diagnostics.CeipEnabled = int.Parse(ddlCeip.SelectedValue);
                    BuildMasterConfig.Service.RestartRequested = true;
                    BuildMasterConfig.Web.RestartRequested = true;
                    // Redirecting after the postback reloads the page with a fresh request, so the
                    // info box and drop-down reflect the value just saved.
                    this.RedirectAndCompleteRequest(BuildUrl());
                }
            );

            // The true argument marks the CEIP tab as selected, and the log messages tab links
            // back to the error log page.
            MainContent.Add(
                new Privobex.BuildMaster.Web.WebApplication.Controls.SimpleAdministrationBanner("Customer Experience & Improvement"),
                new Privobex.Web.Controls.Layout.ContentContainer
                (
                    new UnderlinedTabs
                    (
                        new Tab
                        (
                            "Log Messages",
                            ErrorLogPage.BuildUrl(),
                            false
                        ),
                        new Tab
                        (
                            "Customer Experience & Improvement",
                            BuildUrl(),
                            true
                        )
                    )
                    , CreateInfoBox(),
                    new SlimFormField("CEIP enrollment:", ddlCeip),
                    new ActionButtonContainer(btnSave)
                )
            );
        }
        /// <summary>
        /// Builds a link to the CEIP documentation that opens in a new browser window. The link
        /// text defaults to the program's full name.
        /// </summary>
        private static A buildLink(string text = "Customer Experience Improvement Program (CEIP)")
        {
            return new A("https://docs.example/support/documentation/various/ceip/overview?utm_source=buildmaster&utm_medium=product&utm_campaign=buildmaster6", text)
            {
                Target = "_blank"
            };
        }

        private static InfoBox CreateInfoBox()
        {
            InfoBoxType boxType;
            object[] enrollmentText;

            // With CeipEnabled set to -1, the box is a Warning with "not" in bold. A value of 0
            // gives a Note that also mentions the message on the home page.
            if (BuildMasterConfig.Diagnostics.CeipEnabled == 1)
            {
                boxType = InfoBoxType.Success;
                enrollmentText = new object[] { "This installation of ", SDK.ProductName, " is enrolled in the ", buildLink(), "." };
            }
            else if (BuildMasterConfig.Diagnostics.CeipEnabled == -1)
            {
                boxType = InfoBoxType.Warning;
                enrollmentText = new object[] { "This installation of ", SDK.ProductName, " is ", new B("not"), " enrolled in the ", buildLink(), "." };
            }
            else
            {
                boxType = InfoBoxType.Note;
                enrollmentText = new object[] { "This installation of ", SDK.ProductName, " is ", new B("not"), " enrolled in the ", buildLink(), " and a message will be shown on the ", SDK.ProductName, " home page." };
            }

            var box = new InfoBox
            (
                new P(enrollmentText, " You can change this setting below."),
                new P("For more information on what data is collected, how it is handled, and other frequently asked questions, visit the documentation on the Privobex website: ", buildLink("https://docs.example/support/documentation/various/ceip/overview")),
                new P(new B("Note: "), "If this setting is changed, the web site and Windows service must be restarted in order to take effect.")
                
            );

            box.BoxType = boxType;
            return box;
        }
    }
}
