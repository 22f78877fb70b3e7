/*
 * Lets a user pick a new dashboard gadget in a pop-up page that requires the Application_Manage
 * task. The page lists gadgets of release scope under a heading and offers a button to close the
 * modal. The base controls are built first so that MainContent exists before the three controls
 * are added.
 */
using Privobex.BuildMaster.Data;
using Privobex.BuildMaster.Extensibility.Gadgets;
using Privobex.BuildMaster.Web.Controls;
using Privobex.BuildMaster.Web.Security;
using Privobex.Web;
using Privobex.Web.Controls;
using Privobex.Web.Controls.ButtonLinks;
using Privobex.Web.Controls.SimpleHtml;
using Privobex.Web.Handlers;

namespace Privobex.BuildMaster.Web.WebApplication.Applications.Releases.Dashboard
{
    [Tag("gadgets")]
    [Tag("releases")]
    public sealed class AddGadget : LegacyPopUpPageBase
    {
        public AddGadget()
        {
            this.Title = "Add a Gadget";
        }

        protected override SecuredTask[] TasksPerformed 
        { 
            get { return new[] { SecuredTasks.Application_Manage }; }
        }

        protected override void CreateChildControls()
        {
            base.CreateChildControls();
            
            this.MainContent.Add(
                new PageHeading { Description = "Select the type of gadget you would like to add to the dashboard." },
                new GadgetList(GadgetScope.Release),
                new CloseModalButtonLink()
            );
        }
    }
}
