/*
 * Shows every piece of infrastructure as read-only JSON in a modal and lets the user download the
 * same data as a file. CreateChildControls reads the infrastructure synchronously, wraps it in
 * AllInfrastructureJsonModel and puts its ToString text in the editor. The Download button points
 * at the Ajax URL of DownloadInfrastructureAsync, which reads the data again asynchronously and
 * streams it to the response, so the file reflects the data at click time rather than at page
 * load.
 */
using System;
using System.IO;
using System.Text;
using System.Threading.Tasks;
using System.Web;
using System.Web.UI.WebControls;
using Privobex.BuildMaster.Data;
using Privobex.BuildMaster.Infrastructure;
using Privobex.BuildMaster.Web.WebApplication.Controls;
using Privobex.Security;
using Privobex.Web;
using Privobex.Web.Controls;
using Privobex.Web.Controls.ButtonLinks;
using Privobex.Web.Controls.Layout;
using Privobex.Web.Controls.SimpleHtml;
using Privobex.Web.Handlers;
using Privobex.Web.HttpArgs;
using Privobex.Web.PageFree;

namespace Privobex.BuildMaster.Web.WebApplication.Pages.Administration.Infrastructure
{
    [ModalPage(Width = 600, Height = 500)]
    [PageTitle("Export Infrastructure")]
    [CanonicalUrl("/administration/infrastructure/export")]
    [SecuredTaskRequired(BuildMasterSecuredTask.ManageInfrastructure)]
    internal sealed class ExportInfrastructurePage : BuildMasterSimplePage
    {
        public static new string BuildUrl() => HttpArgumentProvider.BuildUrl<ExportInfrastructurePage>();

        protected override void CreateChildControls()
        {
            var reader = DB.Infrastructure_GetInfrastructure();
            var exportObj = new AllInfrastructureJsonModel(reader);
            var text = exportObj.ToString();

            this.MainContent.Add(
                new SimpleCodeEditor
                {
                    Text = text,
                    Mode = "json",
                    Width = Unit.Percentage(100),
                    Height = 400,
                    ReadOnly = true
                },
                new ActionButtonContainer(
                    new ButtonLink(Ajax.GetUrl(DownloadInfrastructureAsync), "Download"),
                    new CloseModalButtonLink()
                )
            );
        }

        /// <summary>
        /// The page's own task check is repeated here because the button reaches this method
        /// through its own Ajax URL.
        /// </summary>
        [SecuredTaskRequired(BuildMasterSecuredTask.ManageInfrastructure)]
        [AjaxMethod]
        private static async Task DownloadInfrastructureAsync(HttpContext context)
        {
            using (var buffer = new MemoryStream())
            {
                // leaveOpen is true so that disposing the writer flushes the JSON into buffer
                // without closing it, leaving buffer readable for the transmit below.
                using (var writer = new StreamWriter(buffer, PrivobexLib.UTF8Encoding, 16, true))
                    new AllInfrastructureJsonModel(await new DB.Context(false).Infrastructure_GetInfrastructureAsync()).Write(writer, true);

                // Writing leaves the position at the end; rewinding makes the transmit send the
                // whole content.
                buffer.Position = 0;
                await context.Response.TransmitStreamAsync(buffer, "BuildMasterInfrastructure.json", "application/json");
            }
        }
    }
}
