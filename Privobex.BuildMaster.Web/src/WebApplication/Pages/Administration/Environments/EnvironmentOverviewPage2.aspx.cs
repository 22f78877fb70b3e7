/*
 * Renders the environments administration page as a banner showing the page title, then a table of
 * environments with buttons to resequence and create environments. The buttons are shown only to
 * users who may manage environments.
 */
using System;
using Privobex.BuildMaster;
using Privobex.BuildMaster.Data;
using Privobex.BuildMaster.Web.Controls;
using Privobex.BuildMaster.Web.WebApplication.Controls;
using Privobex.Documentation;
using Privobex.BuildMaster.Web.Security;
using Privobex.Web.PageFree;
using Privobex.Web.Controls;
using Privobex.Web.Controls.Layout;
using Privobex.Web.Controls.ButtonLinks;

namespace Privobex.BuildMaster.Web.WebApplication.Pages.Administration.Environments
{
    [Tag("environments")]
    [PageTitle("Environments")]
    [CanonicalUrl("/administration/environments")]
    [SecuredTaskRequired(SecuredTask.Environments_View)]
    internal sealed class EnvironmentOverviewPage2 : BuildMasterPage
    {
        /// <summary>
        /// BuildBaseUrl is called with no query arguments, so every link to this page is the same
        /// bare URL.
        /// </summary>
        public static string BuildUrl()
        {
            return BuildBaseUrl<EnvironmentOverviewPage2>();
        }

        protected override void CreateChildControls()
        {
            // The button container's Visible flag is set once, while the controls are being built,
            // from Environments_Manage. Users who can only view environments see the table without
            // the resequence and create actions. The create button opens the add page in a modal
            // with ModalHeight 300.
            this.MainContent.Add(
                new SimpleAdministrationBanner(this.Title),
                new ContentContainer(
                    new DescendantEnvironmentsTable(),
                    new ActionButtonContainer(
                        new ButtonLink
                        {
                            InnerText = "Resequence Environments",
                            Href = ResequenceEnvironmentsPage.BuildUrl(),
                            Class = "button solid grey"
                        },
                        new OpenModalButtonLink
                        {
                            InnerText = "Create Environment",
                            Href = AddEnvironmentPage.BuildUrl(),
                            ModalHeight = 300
                        }
                    ) { Visible = WebUserContext.CanPerformTask(SecuredTask.Environments_Manage) }
                )
            );
        }

    }
}
