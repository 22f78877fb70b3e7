/*
 * Builds a modal page that edits an application's issue-tracking category filter as a chain of
 * cascading dropdowns, one per category level the provider reports. The application's saved filter
 * is read first, and each dropdown's Load handler fills that level from categories shared with the
 * previous handler. Each handler then passes the chosen entry's subcategories on to the next level
 * and records the chosen id. Clicking save writes the recorded ids back to the application and
 * closes the modal.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Web.UI;
using System.Web.UI.WebControls;
using Privobex.BuildMaster.Data;
using Privobex.BuildMaster.Extensibility.Providers.IssueTracking;
using Privobex.BuildMaster.Web.WebApplication.Controls.CoreLayout;
using Privobex.BuildMaster.Web.WebApplication.PageFree;
using Privobex.Documentation;
using Privobex.Security;
using Privobex.Serialization;
using Privobex.Web;
using Privobex.Web.Controls;
using Privobex.Web.Controls.ButtonLinks;
using Privobex.Web.Controls.Layout;
using Privobex.Web.PageFree;

namespace Privobex.BuildMaster.Web.WebApplication.Pages.Applications
{
    [ModalPage(MinimumWidth = 650, MinimumHeight = 400)]
    [Tag("issue-tracking")]
    [ApplicationCanonicalUrl("/issue-tracker")]
    [ApplicationNavigationCategory(PrimaryApplicationNavigationCategory.Settings)]
    [SecuredTaskRequired(BuildMasterSecuredTask.IssueTracking_Manage)]
    internal sealed class EditIssueTrackerPage : ApplicationPageBase
    {
        public static string BuildUrl(int applicationId) => BuildBaseUrl<EditIssueTrackerPage>(applicationId);

        protected override void CreateChildControls()
        {
            var application = DB.Applications_GetApplication(this.ApplicationId);

            this.Title = application.Application_Name + " Issue Tracking Integration";

            // The saved filter is a serialized string array holding one category id per level; a
            // null column is read as empty, so every level starts with no preset selection.
            var currentCategoryFilter = Persistence.DeserializeToStringArray(application.IssueTracking_CategoryIdList_Text ?? string.Empty);
            // Filled by the dropdown Load handlers in level order and read by the save Click
            // handler, which runs after Load on a postback, so it sees the full chain.
            var newCategoryFilter = new List<string>();

            var ctlIssueTrackingCategories = new Control();
            ctlIssueTrackingCategories.Load += (s, e) =>
            {
                try
                {
                    // If the application has no provider id, .Value throws and the general catch
                    // below shows the message in an error box.
                    using (var client = Util.Providers.CreateProviderFromId<IssueTrackingProviderBase>(application.IssueTracking_Provider_Id.Value))
                    {
                        var ictf = client as ICategoryFilterable;

                        // A provider that does not implement ICategoryFilterable cannot be
                        // filtered, so a notice replaces the dropdowns.
                        if (ictf == null)
                        {
                            ctlIssueTrackingCategories.Controls.Add(
                                new InfoBox { BoxType = InfoBoxType.Notice, Controls = { new LiteralControl("There are no categories to select.") } }
                            );
                        }
                        else
                        {
                            string[] categoryTypeNames = ictf.CategoryTypeNames;
                            var topCategories = ictf.GetCategories();

                            // Every level except the last posts back on change, so picking a
                            // parent rebuilds the child levels from the new subcategories.
                            for (int i = 0; i < categoryTypeNames.Length; i++)
                            {
                                // Copied per iteration because the lambda would otherwise capture
                                // the shared loop variable and see its final value.
                                int index = i;
                                var ddlCategories = new DropDownList
                                {
                                    ID = "issue-tracker-category-" + i,
                                    EnableViewState = false,
                                    AutoPostBack = i < categoryTypeNames.Length - 1
                                };

                                ddlCategories.Items.Add(new ListItem("<select>", string.Empty));
                                // Each dropdown is added during the container's Load and catches
                                // up on its own Load as it is added, so levels run in order and
                                // topCategories carries one level's result into the next.
                                ddlCategories.Load += (_s, _e) => 
                                {
                                    // With no matching selection at the previous level, this level
                                    // keeps only the placeholder and adds nothing to the new
                                    // filter.
                                    if (topCategories == null)
                                        return;

                                    // On a postback the browser's posted value wins; on first load
                                    // the saved id for this level is used, or null when the saved
                                    // filter has fewer levels.
                                    string selectedId = ddlCategories.Page.IsPostBack
                                        ? ddlCategories.Page.Request.Form[ddlCategories.UniqueID]
                                        : (index < currentCategoryFilter.Length ? currentCategoryFilter[index] : null);

                                    IssueTrackerCategory[] subcategories = null;

                                    foreach (var c in topCategories)
                                    {
                                        ddlCategories.Items.Add(new ListItem(c.CategoryName, c.CategoryId));
                                        if (c.CategoryId == selectedId)
                                            subcategories = c.Subcategories;
                                    }

                                    // Example: levels ["Project","Version"] with saved ["P1"].
                                    // Level 0 selects P1 and passes P1's subcategories on. Level 1
                                    // lists them with no selection, giving a new filter of ["P1",
                                    // null].
                                    topCategories = subcategories;
                                    newCategoryFilter.Add(selectedId);
                                    ddlCategories.SelectedValue = selectedId;
                                };

                                ctlIssueTrackingCategories.Controls.Add(new SlimFormField(categoryTypeNames[i] + ":", ddlCategories));
                            }
                        }
                    }
                }
                catch (TargetInvocationException ex)
                {
                    ctlIssueTrackingCategories.Controls.Add(
                        new InfoBox { BoxType = InfoBoxType.Error, Controls = { new LiteralControl("An error occurred while loading this provider: " + ex.InnerException.Message) } }
                    );
                }
                catch (Exception ex)
                {
                    ctlIssueTrackingCategories.Controls.Add(
                        new InfoBox { BoxType = InfoBoxType.Error, Controls = { new LiteralControl("An error occurred while loading this provider: " + ex.Message) } }
                    );
                }
            };

            var btnSave = new PostBackButtonLink { InnerText = "Save Settings" };
            btnSave.Click += (s, e) =>
            {
                // The provider id is kept unchanged and only the category list is replaced with
                // the ids gathered during this request's Load.
                DB.Applications_SetIssueTracker(application.Application_Id, application.IssueTracking_Provider_Id, null, Persistence.SerializeStringArray(newCategoryFilter.ToArray()), null);
                this.CloseModalWindow(true);
            };

            this.MainContent.Add(
                new SlimFormField("Issue filtering:", ctlIssueTrackingCategories)
                {
                    HelpText = "Customize your issue tracker to retrieve only the issues applicable to this application."
                },
                new ActionButtonContainer(
                    btnSave,
                    new CloseModalButtonLink()
                )
            );
        }
    }
}
