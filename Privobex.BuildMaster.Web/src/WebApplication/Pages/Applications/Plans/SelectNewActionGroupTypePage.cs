/*
 * Shows a modal picker for adding an action group to one application environment: start empty,
 * copy an existing group, or link to one that shares actions. Each choice is a styled item holding
 * a link to a separate page, with the application id in the path and the environment id in the
 * query string. A small jQuery script that runs on document ready makes the whole item clickable,
 * not just its link text.
 */
using System;
using System.Linq;
using System.Web.UI;
using Privobex.BuildMaster.Web.Controls;
using Privobex.BuildMaster.Web.Security;
using Privobex.BuildMaster.Web.WebApplication.PageFree;
using Privobex.Web.ClientResources;
using Privobex.Web.Controls;
using Privobex.Web.Controls.ButtonLinks;
using Privobex.Web.Controls.SimpleHtml;
using Privobex.Web.HttpArgs;
using Privobex.Web.PageFree;

namespace Privobex.BuildMaster.Web.WebApplication.Pages.Applications.Plans
{
    [PageFree.ApplicationCanonicalUrl("/plans/select-new-action-group-type")]
    [ModalPage]
    [PageTitle("Create New Action Group")]
    [SecuredTaskRequired(SecuredTask.EditPlanStructure)]
    [Tag("deployment-plans")]
    internal sealed class SelectNewActionGroupTypePage : ApplicationPageBase, IScopedByEnvironment
    {
        [QueryStringArgument]
        public int EnvironmentId { get; set; }

        /// <summary>
        /// Satisfies the environment scope interface; because the property is a plain int, the
        /// nullable value always has one.
        /// </summary>
        int? IScopedByEnvironment.EnvironmentId { get { return this.EnvironmentId; } }

        public override ResourceVersion TargetClientResourceVersion
        {
            get
            {
                return PrivobexLibCR.Versions.jq171;
            }
        }

        public static string BuildUrl(int applicationId, int environmentId)
        {
            // Produces the URL of this picker, carrying the environment id as the query argument
            // bound to EnvironmentId.
            return BuildBaseUrl<SelectNewActionGroupTypePage>(applicationId, Arg("EnvironmentId", environmentId));
        }

        protected override void CreateChildControls()
        {
            this.MainContent.Add(
                new P("Select the type of action group to create"),
                new Div(
                    new Div(new A() { InnerText = "Create Empty Action Group", Href = string.Format("/Applications/{0}/Plans/CreateNewActionGroup.aspx?environmentId={1}", this.ApplicationId, this.EnvironmentId) }) { Class = "bmItemPickList-title" },
                    new Div("Create an empty action group in this environment.") { Class = "bmItemPickList-desc" }
                ) { Class = "bmItemPickList-item" },
                new Div(
                    new Div(new A() { InnerText = "Copy Action Group", Href = string.Format("/Applications/{0}/Plans/CreateActionGroupCopy.aspx?environmentId={1}", this.ApplicationId, this.EnvironmentId) }) { Class = "bmItemPickList-title" },
                    new Div("Copy the actions from an existing action group (in this or another application).") { Class = "bmItemPickList-desc" }
                ) { Class = "bmItemPickList-item" },
                new Div(
                    new Div(new A() { InnerText = "Create Linked Action Group", Href = string.Format("/Applications/{0}/Plans/CreateActionGroupLink.aspx?environmentId={1}", this.ApplicationId, this.EnvironmentId) }) { Class = "bmItemPickList-title" },
                    new Div("Create an action group that shares actions with another action group (in this or another application).") { Class = "bmItemPickList-desc" }
                ) { Class = "bmItemPickList-item" },
                new RenderJQueryDocReadyDelegator(writer =>
                {
                    // Clicking anywhere in an item navigates to the href of the anchor found
                    // inside it; the selector's bmItemPickList-item class must match the class set
                    // on the item divs above.
                    writer.WriteLine("$('div.bmItemPickList-item').click(function(){");
                    writer.WriteLine("window.location=$(this).find('a').attr('href');");
                    writer.WriteLine("});");
                }),
                new ActionButtonContainer(
                    new CloseModalButtonLink()
                )
            );
        }
    }
}
