/*
 * Renders one issue as a div with a heading, an optional description and a footer showing its id
 * and status. It also offers an AJAX action that opens or closes the issue. The edit and toggle
 * links appear only when BuildMasterIssue_Indicator is set and the caller passed canManage. The
 * toggle handler receives the application id, issue id and build number captured at render time.
 */
using System;
using System.Web.UI.WebControls;
using Privobex.BuildMaster.Data;
using Privobex.BuildMaster.Data.Tables;
using Privobex.BuildMaster.Web.Controls;
using Privobex.BuildMaster.Web.WebApplication.Pages.Applications.IssueTracking;
using Privobex.BuildMaster.Web.WebApplication.Pages.Issues;
using Privobex.BuildMaster.Web.Security;
using Privobex.Diagnostics;
using Privobex.Web.Controls;
using Privobex.Web.Controls.SimpleHtml;
using Privobex.Web.Handlers;
using ModalHyperLink = Privobex.Web.Controls.ModalHyperLink;

namespace Privobex.BuildMaster.Web.WebApplication.Controls
{
    public class IssueDiv : Div
    {
        public IssueDiv( Issues_Extended issue, bool canManage, string buildNumber = null )
        {
            if ( issue == null )
                throw new ArgumentNullException( "issue" );

            this.IsIdRequired = true;
            this.Class = "issue";

            // Status text from the tracker comes first. Without it, the status follows
            // Closed_Indicator: for example, a closed issue with no tracker status shows "Closed".
            var issueStatus = issue.IssueTracker_IssueStatus_Text ?? ( issue.Closed_Indicator ? "Closed" : "Open" );

            // The type block uses the success style for closed issues and the warning style for
            // open ones. The toggle link's class names the action a click performs: redo for a
            // closed issue, which reopens it, and deploy for an open one, which closes it. This
            // div is passed as UpdateOnClose.
            Controls.Add(
                new Div( 
                    new InfoBlock( new LiteralHtml( "&nbsp;" ), issue.Type_Text ?? "", " - " ) { BlockType = issue.Closed_Indicator ? InfoBlockType.Success : InfoBlockType.Warning, Solid = false },
                    new B( 
                        new ModalHyperLink
                        {
                            InnerText = issue.Title_Text,
                            Href = ViewIssuePage.BuildUrl( issue.Application_Id, issue.Issue_Id )
                        } ),
                    new Span(
                            new SmallEditButton
                            {
                                Href = CreateOrEditIssuePage.BuildUrl( issue.Application_Id, null, null, issue.Issue_Id ),
                                Visible = ( issue.BuildMasterIssue_Indicator && canManage )
                            },
                         new ActionHyperLink
                        {
                            Class = issue.Closed_Indicator ? "SmallRedoButton" : "SmallDeployButton",
                            Visible = ( issue.BuildMasterIssue_Indicator && canManage ),
                            ActionHandler = ActionHandlerDirective.Create<int, int, string>( ToggleIssueStatus, issue.Application_Id, issue.Issue_Id, buildNumber ),
                            UpdateOnClose = this
                        }
                    ){ Class = "issue-admin" }
                ){ Class = "issue-heading" },
                new Pre( GetIssueDescription( issue ) )
                {
                    Class = "issue-description",
                    Visible = !string.IsNullOrEmpty(issue.Description_Text)
                },
                new Div(
                    new B( AH.CoalesceString( issue.IssueTracker_IssueId_Text, issue.Issue_Id.ToString() ) )
                    {
                        Class = "id"
                    },
                    " - [",
                    new I( issueStatus ),
                    "]"
                ) { Class = "issue-footer" }
            );
        }

        private static object GetIssueDescription( Issues_Extended issue )
        {
            // An empty description yields an empty string, and the Visible check on the Pre hides
            // that element anyway.
            if ( string.IsNullOrEmpty( issue.Description_Text ) )
                return string.Empty;

            if ( issue.IssueTracker_IssueId_Text != null )
            {
                // If there is an external issue, the Description_Text field should contain HTML we want rendered as HTML,
                // otherwise there's data in there that contains HTML that we want escaped out (which happens by default).
                return new LiteralHtml( issue.Description_Text );
            }
            else
            {
                return issue.Description_Text;
            }
        }

        /// <summary>
        /// Runs as an AJAX call that requires the Operations_ChangeIssueStatus task. It reads the
        /// issue's current state and flips it, so two quick clicks close the issue and then reopen
        /// it.
        /// </summary>
        [AjaxMethod]
        [SecuredTaskRequired( SecuredTask.Operations_ChangeIssueStatus )]
        private static void ToggleIssueStatus( int applicationId, int issueId, string buildNumber )
        {
            var issue = DB.Issues_GetIssue( applicationId, issueId );
            // An issue that can no longer be found is ignored, with no error.
            if ( issue == null )
                return;

            if ( issue.Closed_Indicator )
            {
                DB.Issues_ReopenIssue( applicationId, issueId );
            }
            else
            {
                DB.Issues_CloseIssue( applicationId, issueId );
            }
        }
    }
}
