/*
 * Picks what the modal for an application's external issue source shows, based on how many issue
 * sources have an Application_Id equal to this page's ApplicationId. With none, it lists the
 * installed issue source types by name, each linking to the issue source editor with this
 * application's id, or shows an info box when no extension provides any. With exactly one, the
 * request is redirected to the editor for that source. With several, it shows a warning that
 * points to the issue sources overview page, and a close button is added after the branch.
 */
using System;
using System.Linq;
using Privobex.BuildMaster.Data;
using Privobex.BuildMaster.Data.Tables;
using Privobex.BuildMaster.Extensibility;
using Privobex.BuildMaster.Web.Controls;
using Privobex.BuildMaster.Web.WebApplication.PageFree;
using Privobex.BuildMaster.Web.WebApplication.Pages.Administration.Extensions;
using Privobex.Extensibility.IssueSources;
using Privobex.Security;
using Privobex.Web;
using Privobex.Web.Controls;
using Privobex.Web.Controls.ButtonLinks;
using Privobex.Web.Controls.Layout;
using Privobex.Web.Controls.SimpleHtml;
using Privobex.Web.HttpArgs;
using Privobex.Web.PageFree;
using ActionButtonContainer = Privobex.Web.Controls.Layout.ActionButtonContainer;
using InfoBox = Privobex.Web.Controls.InfoBox;

namespace Privobex.BuildMaster.Web.WebApplication.Pages.Issues
{
    [Privobex.Web.PageFree.ModalPage]
    [Privobex.Web.PageFree.CanonicalUrl("/issues/external")]
    [Privobex.Web.PageFree.PageTitle("Configure External Issue Source")]
    [Privobex.Security.SecuredTaskRequired(BuildMasterSecuredTask.ManageAdvisorySources)]
    internal sealed class EditApplicationIssueSourcePage : BuildMasterSimplePage, IApplicationHandler
    {
        /// <summary>
        /// Used both to filter the stored issue sources and as the application id handed to the
        /// editor links.
        /// </summary>
        public ApplicationId ApplicationId { get; set; }

        public static string BuildUrl(ApplicationId applicationId)
        {
            return BuildUrlBase<EditApplicationIssueSourcePage>(applicationId);
        }

        protected override void CreateChildControls()
        {
            // Every issue source is loaded and then filtered in memory, so only sources whose
            // Application_Id matches this page's ApplicationId are counted.
            var sources = DB.IssueSources_GetIssueSources()
                .Where(i => this.ApplicationId == (ApplicationId)i.Application_Id)
                .ToList();

            if (sources.Count == 0)
            {
                // Ordering by Name keeps the type pick list alphabetical.
                var advisorySourceTypes = ExtensionsManager.GetComponentsByBaseClass<IssueSource>().OrderBy(c => c.Name).ToList();

                if (advisorySourceTypes.Count == 0)
                {
                    this.MainContent.Add(
                        InfoBox.Info(
                            new P("There are no issue sources in any currently installed extensions."),
                            new P("Visit the ", new A(ExtensionsOverviewPage.BuildUrl(), "Extensions page") { Target = "_top" }, " to install an extension that contains one.")
                        )
                    );
                }
                else
                {
                    this.MainContent.Add(
                        new H2("Select Issue Source Type"),
                        new PickList(
                        from c in advisorySourceTypes
                        select new PickListItem(
                            EditIssueSourcePage.BuildUrl(null, c.ComponentType, null, (int?)this.ApplicationId),
                            c.Name,
                            c.Description
                        )
                    )
                    );
                }
            }
            else if(sources.Count == 1)
            {
                var singleSource = sources.FirstOrDefault();
                // The existing source's id is passed with no component type, so the editor opens
                // that source rather than a new one of some type.
                var newSourceUrl = EditIssueSourcePage.BuildUrl(singleSource?.IssueSource_Id, null, null, (int?)this.ApplicationId);
                Context.Response.RedirectAndCompleteRequest(newSourceUrl);
            }
            else if (sources.Count > 1)
            {
                // With more than one matching source there is no single one to edit, so the user
                // is pointed to the overview page; Target "_top" makes the link open outside the
                // modal frame.
                this.MainContent.Add(
                    InfoBox.Warning(new P("This application has multiple issue sources configured; use the ", new A(IssueSourcesOverviewPage.BuildUrl(), "issue sources page") { Target = "_top" }, " to configure these."))
                );
            }

            // The close button is added after the branch, so the no-source and several-source
            // views both end with a way out of the modal.
            this.MainContent.Add(
                new ActionButtonContainer(
                    new CloseModalButtonLink()
                )
            );
        }
    }
}
