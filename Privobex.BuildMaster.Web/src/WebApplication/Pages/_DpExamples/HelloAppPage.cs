/*
 * Example page for one application. Its initial data is the application's row, loaded by
 * ApplicationId, and its content is a small layout whose heading, input and filter bind to the
 * Application_Name property of that data.
 */
using Privobex.BuildMaster.Data;
using Privobex.BuildMaster.Data.Tables;
using Privobex.BuildMaster.Web.WebApplication;
using Privobex.BuildMaster.Web.WebApplication.Pages.Applications;
using Privobex.BuildMaster.Web.WebApplication.PageFree;
using Privobex.Web.Controls;
using Privobex.Web.Controls.SimpleHtml;
using Privobex.Web.DP;
using Privobex.Web.PageFree;
using System.Linq;

namespace Privobex.BuildMaster.Web.WebApplication.Pages._DpExamples
{
    [PageTitle("Hello, Dears")]
    [Tag("approvals")]
    [ApplicationCanonicalUrl("/dp/hello")]
    internal sealed class HelloAppPage : ApplicationDpPageBase<Applications_Extended>
    {

        /// <summary>
        /// Uses First, so it throws if the stored procedure returns no row for this ApplicationId.
        /// </summary>
        public override Applications_Extended CreateInitialData()
        {
            //use applicationId to load application
            return StoredProcs.Applications_GetApplication(ApplicationId).Execute().First();
        }

        protected override ISimpleControl CreateMainContentControl()
        {
            base.CreateMainContentControl();
            // nameof keeps these bindings in step with the Applications_Extended property names if
            // one is renamed. The status image and tag box use fixed sample values, not the loaded
            // data.
            return new Div(
                new H1("Hello Daaaars"),
                new Div(
                    new ElementAttribute("class", "white-box"),
                    new H2(DpBind.text(nameof(Applications_Extended.Application_Name)), DpBind.visible(nameof(Applications_Extended.Application_Name))),
                    new DpInput(nameof(Applications_Extended.Application_Name)) { Required = true },
                    new DpStatusImg {Status=BuildMaster.Web.Controls.StatusType.Failed, Size = 16},
                    new DpTagTextBox { Tags = new[] { "a", "blas", "terb" }, DefaultText = "for ples" },
                    new DpFilter(new H3("I am of the siiimple html")) { HashKeys = { nameof(Applications_Extended.Application_Name)} }
                ));
        }
    }
}
