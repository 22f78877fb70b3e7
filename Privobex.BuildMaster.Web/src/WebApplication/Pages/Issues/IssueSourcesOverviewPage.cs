/*
 * Administration page that lists every issue source in a table with its name, description, scope
 * and a delete button. Each stored row's configuration XML is deserialized into an IssueSource,
 * and any exception is kept with the row, so one unreadable configuration shows as an error in its
 * Description cell instead of failing the page. The ManageIssueSources check, made once per
 * render, decides whether edit links, delete buttons and the create button appear.
 * DeleteIssueSource runs as an AJAX call and checks that task again itself. The create and delete
 * modals name the table in UpdateOnClose so it refreshes when they close.
 */
using System;
using System.ComponentModel;
using System.Linq;
using Privobex.BuildMaster.Data;
using Privobex.BuildMaster.Data.Tables;
using Privobex.BuildMaster.Web.Controls;
using Privobex.BuildMaster.Web.Security;
using Privobex.BuildMaster.Web.WebApplication.Controls;
using Privobex.Extensibility.IssueSources;
using Privobex.Security;
using Privobex.Serialization;
using Privobex.Web.Controls;
using Privobex.Web.Controls.ButtonLinks;
using Privobex.Web.Controls.Layout;
using Privobex.Web.Controls.SimpleHtml;
using Privobex.Web.Handlers;
using Privobex.Web.HttpArgs;
using Privobex.Web.PageFree;
using ActionButtonContainer = Privobex.Web.Controls.Layout.ActionButtonContainer;
using InfoBox = Privobex.Web.Controls.InfoBox;
using ModalHyperLink = Privobex.Web.Controls.ModalHyperLink;
using StyledTable = Privobex.Web.Controls.StyledTable;

namespace Privobex.BuildMaster.Web.WebApplication.Pages.Issues
{
    [Privobex.Web.PageFree.CanonicalUrl("/administration/issue-sources")]
    [Privobex.Web.PageFree.PageTitle("Issue Sources")]
    internal sealed class IssueSourcesOverviewPage : BuildMasterSimplePage
    {
        public static string BuildUrl()
        {
            return HttpArgumentProvider.BuildUrl<IssueSourcesOverviewPage>();
        }

        protected override void CreateChildControls()
        {
            // Computed once and reused for the edit links, the delete buttons and the create
            // button.
            var canManage = WebUserContext.CanPerformTask(BuildMasterSecuredTask.ManageIssueSources);

            var issueSources = new DB.Context()
                .IssueSources_GetIssueSources()
                .Select(
                    s =>
                    {
                        IssueSource source = null;
                        Exception exception = null;
                        try
                        {
                            // A null configuration leaves source null without an exception, so
                            // that row's description falls through to "Unknown type".
                            source = s.IssueSource_Configuration == null ? null : (IssueSource)Persistence.DeserializeFromPersistedObjectXml(s.IssueSource_Configuration);
                        }
                        catch (Exception ex)
                        {
                            // The exception is kept instead of rethrown so the row can still be
                            // listed, with the message shown in its Description column.
                            exception = ex;
                        }
                        return new
                        {
                            Data = s,
                            Source = source,
                            TypeName = source?.GetType()?.GetCustomAttribute<DisplayNameAttribute>()?.DisplayName,
                            Exception = exception
                        };
                    }).ToList();

            // Hidden when there are no issue sources; the warning info box below is shown in its
            // place.
            var tblIssueSources = new StyledTable(new StyledTableHeaderRow("Name", "Description", "Scope", ""))
            {
                ID = "tblIssueSources",
                Visible = issueSources.Any()
            };

            tblIssueSources.Rows.AddRange(
                (from s in issueSources
                 select new StyledTableRow(
                     (s.Source != null && canManage) ? new ModalHyperLink(
                            EditIssueSourcePage.BuildUrl(s.Data.IssueSource_Id, null, null, null),
                            s.Data.IssueSource_Name)
                            : (object)s.Data.IssueSource_Name,
                     (object)s.Source?.GetDescription() ?? new InfoBlock(s.Exception?.Message ?? "Unknown type") { Solid = false, BlockType = InfoBlockType.Error },
                     GetScope(s.Data),
                     new InlineButtonContainer(
                         new SmallDeleteActionButton(
                             ActionHandlerDirective.Create<int>(DeleteIssueSource, s.Data.IssueSource_Id),
                             "Are you sure you want to delete this issue source?") { UpdateOnClose = tblIssueSources }
                         ) { Visible = canManage }
                 )).DefaultIfEmpty(new StyledTableRow(new StyledTableCell("There are no issue sources.") { ColumnSpan = 4 }))
            );

            // The explanatory warning shows only when no sources exist, and the create button only
            // for users who can manage sources.
            this.MainContent.Add(
                new SimpleAdministrationBanner(this.Title),
                new ContentContainer(
                    new InfoBox(
                        InfoBoxType.Warning,
                        "No Issue Sources have been configured. Many projects rely on issue tracking tools to manage changes in applications, and integrating these tools into BuildMaster offers several advantages. Find out more about Issue Sources in our ",
                        new A("https://docs.example/buildmaster/verification/issue-tracking", "documentation") { Target = "_blank" },
                        "."
                    ) { Visible = !issueSources.Any() },
                    tblIssueSources,
                    new ActionButtonContainer(
                        new OpenModalButtonLink(SelectIssueSourceTypePage.BuildUrl(), "Create Issue Source") { UpdateOnClose = tblIssueSources }
                    ) { Visible = canManage }
                )
            );
        }

        /// <summary>
        /// Reached directly through an AJAX call, so the explicit privilege check below is what
        /// enforces ManageIssueSources here, because the page class carries no SecuredTaskRequired
        /// attribute.
        /// </summary>
        [AjaxMethod, ForceManualTaskValidation]
        private static void DeleteIssueSource(int id)
        {
            WebUserContext.ValidatePrivileges(BuildMasterSecuredTask.ManageIssueSources);
            DB.IssueSources_DeleteIssueSource(id);
        }

        /// <summary>
        /// Precedence is application, then group, then global: a row with both Application_Id and
        /// ApplicationGroup_Id set shows only the application name. The return type is object so it
        /// can be a string or an italic element.
        /// </summary>
        private static object GetScope(IssueSources_Extended data)
        {
            if (data.Application_Id.HasValue)
                return data.Application_Name;

            if (data.ApplicationGroup_Id.HasValue)
                return "All applications in group: " + data.ApplicationGroup_Name;

            return new I("All applications");
        }
    }
}
