/*
 * Modal that lists every IssueSource component from installed extensions in name order, each
 * linking to the issue source editor for that component type and carrying this page's ReturnUrl.
 * When no extension provides one, an info box with a link to the extensions page is shown above an
 * empty pick list.
 */
using System.Linq;
using Privobex.BuildMaster.Data;
using Privobex.BuildMaster.Extensibility;
using Privobex.BuildMaster.Web.Controls;
using Privobex.BuildMaster.Web.WebApplication.Pages.Administration.Extensions;
using Privobex.Extensibility.IssueSources;
using Privobex.Security;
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
    [Privobex.Web.PageFree.CanonicalUrl("/administration/issue-sources/select-type")]
    [Privobex.Security.SecuredTaskRequired(BuildMasterSecuredTask.ManageIssueSources)]
    internal class SelectIssueSourceTypePage : BuildMasterSimplePage
    {
        /// <summary>
        /// Optional; forwarded unchanged to the editor links.
        /// </summary>
        [QueryStringArgument(IsOptional = true)]
        public string ReturnUrl { get; set; }

        public static string BuildUrl(string returnUrl = null)
        {
            return HttpArgumentProvider.BuildUrl<SelectIssueSourceTypePage>(Arg(nameof(ReturnUrl), returnUrl));
        }

        protected override void CreateChildControls()
        {
            // Set here because the class has no PageTitle attribute.
            this.Title = "Select Issue Source";

            // Materialized once so the Any check and the sorted pick list use the same list.
            var issueManagerTypes = ExtensionsManager.GetComponentsByBaseClass<IssueSource>().ToList();

            // The info box is visible only when the list is empty, and the pick list is then added
            // with no items.
            this.MainContent.Add(
                new InfoBox(
                    InfoBoxType.Info,
                    "There are no issue sources in any currently installed extensions.",
                    new Element("br"),
                    "Visit the ", new A(ExtensionsOverviewPage.BuildUrl(), "Extensions page") { Target = "_top" }, " to install an extension that contains one."
                ) { Visible = !issueManagerTypes.Any() },

                new PickList(
                    from c in issueManagerTypes.OrderBy(c => c.Name)
                    select new PickListItem(
                        EditIssueSourcePage.BuildUrl(null, c.ComponentType, this.ReturnUrl, null),
                        c.Name,
                        c.Description
                    )
                ),
                new ActionButtonContainer(
                    new CloseModalButtonLink()
                )
            );
        }
    }
}
