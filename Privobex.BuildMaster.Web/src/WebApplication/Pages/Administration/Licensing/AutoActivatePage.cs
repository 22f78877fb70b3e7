/*
 * Renders a modal page with an in-progress status block and a Close button, then emits a
 * document-ready call to the client-side AutoActivatePage.Init. It passes Init one JSON object
 * holding a data URL bound to the server-side Activate method, the manual activation page URL and
 * the status block's client ID. Activate reads the activation code that LicensingInformation
 * currently reports and stores it again, returning whether that succeeded.
 */
using System;
using System.Web;
using Privobex.BuildMaster.Licensing;
using Privobex.BuildMaster.Web.Controls;
using static Privobex.PrivobexLib.Util;
using Privobex.Licensing;
using Privobex.Web.Controls;
using Privobex.Web.Controls.ButtonLinks;
using Privobex.Web.Controls.Layout;
using Privobex.Web.Controls.SimpleHtml;
using Privobex.Web.Handlers;
using Privobex.Web.PageFree;
using Privobex.Web.Rendering;
using ActionButtonContainer = Privobex.Web.Controls.Layout.ActionButtonContainer;

namespace Privobex.BuildMaster.Web.WebApplication.Pages.Administration.Licensing
{
    /// <summary>
    /// These attributes let the page run without a valid license, limit it to users with the
    /// ManageSecurity task, and open it as a modal at its canonical URL.
    /// </summary>
    [Privobex.Licensing.LicenseNotRequired]
    [Privobex.Web.PageFree.PageTitle("Activate BuildMaster")]
    [Privobex.Security.SecuredTaskRequired(Privobex.Security.BuildMasterSecuredTask.ManageSecurity)]
    [Privobex.Web.PageFree.ModalPage(MinimumWidth = 640, Height = 200)]
    [Privobex.Web.PageFree.CanonicalUrl("/administration/licensing/activate")]
    internal sealed class AutoActivatePage : BuildMasterSimplePage
    {
        public static string BuildUrl()
        {
            return Privobex.Web.HttpArgs.HttpArgumentProvider.BuildUrl<AutoActivatePage>();
        }

        protected override void CreateChildControls()
        {
            // The fixed ID keeps the ClientID sent to the script below tied to this block, and the
            // block starts in the in-progress state.
            var ctlInfoBlock = new InfoBlock("Activating BuildMaster...")
            {
                BlockType = InfoBlockType.InProgress,
                Solid = false,
                ID = "ctlStatusImg"
            };
            this.MainContent.Add(
                new P(ctlInfoBlock),
                new ActionButtonContainer(new CloseModalButtonLink { InnerText = "Close" })
            );

            this.MainContent.Add(new RenderJQueryDocReadyDelegator(w =>
            {
                w.Write("AutoActivatePage.Init(");
                // The JSON is written between "AutoActivatePage.Init(" and ");", so the output is
                // one call expression with this object as its only argument.
                JavaScript.WriteJson(
                    w,
                    new
                    {
                        activationScriptUrl = DynamicHttpHandling.GetJavascriptDataUrl((Func<bool>)Activate),
                        manualUrl = ManualActivationPage.BuildUrl(),
                        imageElementId = ctlInfoBlock.ClientID
                    }
                );
                w.Write(");");
            }));
        }

        [AjaxMethod]
        private static bool Activate()
        {
            // Any exception from reading or storing the code is swallowed and reported to the
            // caller as false.
            try
            {
                LicensingInformation.SetActivationCode(LicensingInformation.GetActivationCode());
                return true;
            }
            catch { }

            return false;
        }
    }
}
