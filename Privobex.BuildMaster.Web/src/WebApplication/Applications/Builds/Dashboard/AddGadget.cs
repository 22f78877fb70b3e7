/*
 * Pop-up page, open only to users with the build-gadget task, that lets them pick a gadget type
 * for the builds dashboard. It adds three things after the base controls: a heading, a gadget list
 * and a button that closes the modal.
 */
using System.Web;
using System.Web.UI;
using System.Web.UI.WebControls;
using Privobex.BuildMaster.Data;
using Privobex.BuildMaster.Extensibility.Gadgets;
using Privobex.BuildMaster.Web.Controls;
using Privobex.BuildMaster.Web.Controls.Extensions;
using Privobex.BuildMaster.Web.Security;
using Privobex.BuildMaster.Web.WebApplication.Controls;
using Privobex.Web.Controls.ButtonLinks;

namespace Privobex.BuildMaster.Web.WebApplication.Applications.Builds.Dashboard
{
    [Tag("gadgets")]
    public sealed class AddGadget : LegacyPopUpPageBase
    {
        public AddGadget()
        {
            Title = "Add a Gadget";
        }

        protected override SecuredTask[] TasksPerformed { get { return new[] { SecuredTasks.BuildMaster_Gadgets_Build }; } }

        protected override void CreateChildControls()
        {
            base.CreateChildControls();
            
            this.MainContent.Add(new PageHeading
            {
                Description = "Select the type of gadget you would like to add to the dashboard."
            });
            // The Builds scope limits the list to gadgets offered for the builds dashboard.
            this.MainContent.Add(new GadgetList(GadgetScope.Builds));
            this.MainContent.Add(new CloseModalButtonLink());
        }
    }
}
