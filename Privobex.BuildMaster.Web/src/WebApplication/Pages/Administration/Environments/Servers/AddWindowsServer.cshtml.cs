/*
 * Shows a modal form that asks for a host name and redirects to the auto-detect page with that
 * address in its query string. A warning box says the target server must already have an agent
 * installed. The box is shown only while a stored web-config flag is set. Users allowed to manage
 * warnings also get a button that calls an AJAX method to clear that flag.
 */
using Privobex.BuildMaster.Web.Security;
using Privobex.Documentation;
using Privobex.Web.PageFree;
using Privobex.Web.HttpArgs;
using Privobex.Web.Controls.SimpleHtml;
using Privobex.Web.Controls;
using Privobex.Web.Controls.ButtonLinks;
using Privobex.Web.Controls.Layout;

namespace Privobex.BuildMaster.Web.WebApplication.Pages.Administration.Environments.Servers
{
    [ModalPage]
    [PageTitle("Add Server")]
    [SecuredTaskRequired(SecuredTask.ManageServerConfiguration)]
    [CanonicalUrl("/administration/environments/servers/add-windows-server")]
    [Tag("servers")]
    internal sealed class AddWindowsServerPage : BuildMasterPage
    {
        public static string BuildUrl()
        {
            return HttpArgumentProvider.BuildUrl<AddWindowsServerPage>();
        }

        protected override void CreateChildControls()
        {
            var txtAddress = new ValidatingTextBox
            {
                Required = true
            };

            var btnContinue = new PostBackButtonLink
            {
                InnerText = "Continue"
            };
            // The handler reads txtAddress.Text when the postback fires, not when the control is
            // built, so it gets the address the user typed.
            btnContinue.Click += (s, e) => Context.Response.Redirect(AutoDetectServerPage.BuildUrl(txtAddress.Text));

            // The dismiss button names this container as UpdateOnClose, so this region is the part
            // refreshed after the action runs.
            var mainWarning = new Div { ID = "ctlServerWarningContainer" };
            // The dismiss button row is visible only to users with ManageWarnings. The whole box
            // hides once the config flag is false.
            mainWarning.Controls.Add(
                new InfoBox(
                    InfoBoxType.Warning,
                    new P("This page will connect to a Windows-based server that already has a BuildMaster Agent installed."),
                    new ActionButtonContainer(
                        new ActionButtonLink
                        {
                            InnerText = "I know. Don't show this message again.",
                            ActionHandler = ActionHandlerDirective.Create(DisableWarningBox),
                            UpdateOnClose = mainWarning
                        }
                    ) { Visible = WebUserContext.CanPerformTask(SecuredTask.ManageWarnings) }
                )
                { Visible = WebConfig.ShowAddServerAgentRequiredWarning }
            );

            this.MainContent.Add(
                mainWarning,
                new SlimFormField("Host name/address:", txtAddress),
                new ActionButtonContainer(
                    btnContinue,
                    new CloseModalButtonLink()
                )
            );
        }

        [Privobex.Web.Handlers.AjaxMethod]
        [SecuredTaskRequired(SecuredTask.ManageWarnings)]
        private static void DisableWarningBox()
        {
            // The flag lives in shared web config and is read on each render, so clearing it hides
            // the warning on later loads of this page. The attribute enforces ManageWarnings here
            // even if the hidden button is posted anyway.
            WebConfig.ShowAddServerAgentRequiredWarning = false;
        }
    }
}
