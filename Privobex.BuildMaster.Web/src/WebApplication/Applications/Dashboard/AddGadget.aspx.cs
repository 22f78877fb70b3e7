/*
 * Popup page where a user holding the application-manage task picks a gadget to add to an
 * application dashboard. The constructor sets the title. CreateChildControls builds the base
 * controls, then adds a descriptive heading, a gadget list limited to application scope and a
 * close button.
 */
using Privobex.BuildMaster.Extensibility.Gadgets;
using Privobex.BuildMaster.Web.Controls;
using Privobex.BuildMaster.Web.Security;
using Privobex.Web.Controls;
using Privobex.Web.Controls.ButtonLinks;
using Privobex.Web.Controls.SimpleHtml;

namespace Privobex.BuildMaster.Web.WebApplication.Applications.Dashboard
{
    /// <summary>
    /// Picks an application-scoped gadget for the application dashboard.
    /// </summary>
    [Tag("dashboards")]
    [Tag("builds")]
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
            
            // Only application-scoped gadgets are listed; the close button lets the user leave the
            // popup without picking one.
            this.MainContent.Add(
                new PageHeading { Description = "Select the type of gadget you would like to add to the dashboard." },
                new GadgetList(GadgetScope.Application),
                new CloseModalButtonLink()
            );
        }
    }
}
