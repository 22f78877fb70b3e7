/*
 * Shows one database change script, loaded by the ScriptId query argument. If the script belongs
 * to a different application than the one in the URL, the page redirects instead of building
 * controls. Otherwise it builds a details panel, a read-only SQL editor and a delete button, and
 * the edit links open CreateOrUpdateChangeScriptPage in a modal that refreshes this page on close.
 * Deleting goes through the static DeleteChangeScript handler. That handler reloads the script,
 * checks EditChangeScripts against the script's own application inside a transaction, then
 * redirects to the scripts overview.
 */
using System;
using System.Web;
using System.Web.UI;
using System.Web.UI.WebControls;
using Privobex.BuildMaster.Web.Controls;
using Privobex.BuildMaster.Web.WebApplication.Controls;
using Privobex.BuildMaster.Web.WebApplication.Controls.CoreLayout;
using Privobex.Security;
using Privobex.Web;
using Privobex.Web.Controls;
using Privobex.Web.Controls.ButtonLinks;
using Privobex.Web.Controls.Layout;
using Privobex.Web.Controls.SimpleHtml;
using Privobex.Web.Handlers;
using Privobex.Web.HttpArgs;
using Privobex.Web.PageFree;
using ActionButtonContainer = Privobex.Web.Controls.Layout.ActionButtonContainer;
using ModalHyperLink = Privobex.Web.Controls.ModalHyperLink;
using StyledTable = Privobex.Web.Controls.StyledTable;

namespace Privobex.BuildMaster.Web.WebApplication.Pages.Applications.ChangeScripts
{
    /// <summary>
    /// Read-only view of one change script, with edit and delete links for users who may edit its
    /// application's scripts.
    /// </summary>
    [ApplicationNavigationCategory(PrimaryApplicationNavigationCategory.ConfigurationAndDatabases)]
    [Web.WebApplication.PageFree.ApplicationCanonicalUrl("/change-scripts/script")]
    [SecuredTaskRequired(BuildMasterSecuredTask.ViewChangeScripts)]
    internal sealed class ChangeScriptPage : ApplicationSimplePageBase
    {
        [QueryStringArgument]
        public int ScriptId { get; set; }

        public static string BuildUrl(int applicationId, int scriptId)
        {
            // The argument is named "ScriptId", the same as the query-string property read back on
            // this page.
            return BuildBaseUrl<ChangeScriptPage>(applicationId, Arg("ScriptId", scriptId));
        }

        protected override void IncludePageClientResources()
        {
            base.IncludePageClientResources();

            // Base resources are included first, then this page adds one extra client resource on
            // top of them.
            this.IncludeClientResource(Privobex.Web.ClientResources.PrivobexLibWebCR.AH);
        }

        protected override void CreateChildControls()
        {
            // A missing script throws here, so the page never renders with a null script.
            var script = Data.DB.DatabaseChangeScripts_GetChangeScript(this.ScriptId);
            if (script == null)
                throw new ArgumentException("Invalid script ID.");
            // A script reached under another application's URL is redirected to its own
            // application, keeping navigation and permission context consistent.
            if (script.Application_Id != this.ApplicationId)
            {
                this.Context.Response.Redirect(BuildUrl(script.Application_Id, script.Script_Id));
                // Returning right after the redirect leaves MainContent empty, so nothing is built
                // under the wrong application's context.
                return;
            }

            // For example, application "Shop" and script "AddUsers" give the title "Shop Database
            // Change Script - AddUsers".
            this.Title = $"{script.Application_Name} Database Change Script - {script.Script_Name}";

            var application = ApplicationCache.GetApplication(script.Application_Id);

            // The Deployable row shows "(none)" when the script has no deployable name. It is
            // visible only when legacy deployables are enabled or the script has a deployable id.
            // The Release cell links to that release's overview page.
            var properties = new TitledContainer(
                new TitledContainerHeading(
                    "Change Script Details",
                    new ActionButtonContainer(
                        new ModalHyperLink
                        {
                            InnerText = "edit",
                            Href = CreateOrUpdateChangeScriptPage.BuildUrl(null, script.Script_Id),
                            RefreshOnClose = true,
                            ModalWidth = 730,
                            ModalHeight = 520
                        }
                    )
                    {
                        // Checked against the script's application rather than the page's, which
                        // match after the redirect above.
                        Visible = Web.Security.WebUserContext.CanPerformTask(BuildMasterSecuredTask.EditChangeScripts, applicationId: script.Application_Id)
                    }
                ),
                new StyledTable(
                    new StyledTableRow("Release", new A(Pages.Releases.ReleaseOverviewPage.BuildUrl(script.Application_Id, script.Release_Id), script.Release_Name)),
                    new StyledTableRow("Deployable", script.Deployable_Name ?? "(none)")
                    {
                        Visible = BuildMasterConfig.Legacy.Deployables || script.Deployable_Id != null
                    },
                    new StyledTableRow("Status", script.Active_Indicator ? "Active" : "Inactive"),
                    new StyledTableRow("Modified", WUtil.FormatFriendlyUserActionTime(script.ModifiedBy_User_Name, script.ModifiedOn_Date))
                )
            );

            // This edit link has no visibility check of its own; the edit page still enforces
            // EditChangeScripts when opened.
            var scriptText = new TitledContainer(
                new TitledContainerHeading(
                    "Script Text",
                    new ModalHyperLink
                    {
                        InnerText = "edit",
                        Href = CreateOrUpdateChangeScriptPage.BuildUrl(null, script.Script_Id),
                        RefreshOnClose = true,
                        ModalWidth = 730,
                        ModalHeight = 520
                    }
                ),
                new Div(
                    new SimpleCodeEditor
                    {
                        Text = $"--AH:ScriptId={script.Script_Guid};{script.Script_Id}\n\n" + script.Script_Text,
                        ReadOnly = true,
                        Mode = "sqlserver",
                        Width = Unit.Percentage(100),
                        Height = 400
                    }
                )
            );

            // The banner truncates names longer than 50 characters; a 60-character name shows its
            // first 50 characters followed by "...". The delete link targets a data URL for
            // DeleteChangeScript with "?scriptId=" appended. Its onclick returns the result of
            // confirm(), so choosing Cancel stops the navigation.
            this.MainContent.Add(
                new ApplicationNavigationBanner(
                    this.ApplicationId,
                    (script.Script_Name.Length <= 50 ? script.Script_Name : script.Script_Name.Substring(0, 50) + "...")
                )
                {
                    { "Database Change Scripts", ChangeScriptsOverviewPage.BuildUrl(this.ApplicationId) },
                },
                new ContentContainer(
                    properties,
                    scriptText,
                    new ActionButtonContainer(
                        new ButtonLink
                        {
                            Class = "button solid red",
                            InnerText = "Delete Script",
                            Href = DynamicHttpHandling.GetJavascriptDataUrl(new Action<int>(DeleteChangeScript)) + "?scriptId=" + script.Script_Id,
                            Attributes = { ["onclick"] = "return confirm('Are you sure?\\n\\nThis cannot be undone.');" },
                            Visible = Web.Security.WebUserContext.CanPerformTask(BuildMasterSecuredTask.EditChangeScripts, applicationId: script.Application_Id)
                        }
                    )
                )
            );
        }

        /// <summary>
        /// Manual task validation is needed because the application, and so the permission scope,
        /// is known only once the script is loaded.
        /// </summary>
        [AjaxMethod]
        [ForceManualTaskValidation]
        private static void DeleteChangeScript(int scriptId)
        {
            // The variable is declared outside the using block so its value is still available for
            // the redirect once the context is gone.
            int applicationId;
            using (var context = new Data.DB.Context())
            {
                // Lookup, privilege check and delete run in one transaction; a throw before commit
                // leaves the script in place.
                context.BeginTransaction();

                var script = context.DatabaseChangeScripts_GetChangeScript(scriptId);
                // A missing script is reported to the caller as HTTP 400.
                if (script == null)
                    throw new HttpException(400, "Invalid script ID.");

                // The check uses the application stored with the script, because the caller
                // supplies only a script id. It runs before the delete, so an unauthorized request
                // never reaches the delete call.
                Web.Security.WebUserContext.ValidatePrivileges(BuildMasterSecuredTask.EditChangeScripts, applicationId: script.Application_Id);

                context.DatabaseChangeScripts_DeleteChangeScript(scriptId);

                // The commit is reached only after the lookup, the privilege check and the delete
                // have all completed without throwing.
                context.CommitTransaction();

                // Kept outside the using block so the redirect happens after the context is
                // disposed.
                applicationId = script.Application_Id;
            }

            // The browser is sent to the overview of the deleted script's application, which is
            // known only from the script loaded inside the transaction.
            HttpContext.Current.Response.Redirect(ChangeScriptsOverviewPage.BuildUrl(applicationId));
        }
    }
}
