/*
 * Builds the issues panel for a release, or for a single package of it when BuildNumber is set. It
 * checks the user's view, create and sync permissions, loads the issues and drops those whose type
 * the user has hidden. A release gets one table and a package gets three tabs, with each row an
 * IssueDiv. ApplicationId, ReleaseNumber and BuildNumber must be set before Initialize runs,
 * because all content is built there from them.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Privobex.BuildMaster.Data;
using Privobex.BuildMaster.Data.Tables;
using Privobex.BuildMaster.Web.Controls;
using Privobex.BuildMaster.Web.WebApplication.Controls.Layout;
using Privobex.BuildMaster.Web.WebApplication.Pages.Applications.IssueTracking;
using Privobex.BuildMaster.Users;
using Privobex.BuildMaster.Web.Security;
using Privobex.Web.ClientResources;
using Privobex.Web.Controls;
using Privobex.Web.Controls.Layout;
using Privobex.Web.Controls.SimpleHtml;

namespace Privobex.BuildMaster.Web.WebApplication.Controls
{
    internal sealed class IssueSummary : Div
    {
        public int ApplicationId { get; set; }
        public string ReleaseNumber { get; set; }
        public string BuildNumber { get; set; }

        protected override void Initialize()
        {
            base.Initialize();

            this.Controls.Add( this.GetControl() );
        }

        protected override IEnumerable<ClientResource> GetClientResources()
        {
            return base.GetClientResources();
        }

        private Div GetControl()
        {
            var canView = WebUserContext.CanPerformTask( SecuredTask.Applications_ViewApplication, applicationId: this.ApplicationId );
            // Creating an issue needs both the permission and an application that allows
            // BuildMaster issues. The refresh link needs only the permission.
            var allowIssueCreation = WebUserContext.CanPerformTask( SecuredTask.Operations_CreateOrEditIssue, applicationId: this.ApplicationId )
                && (bool)DB.Applications_GetApplication( ApplicationId ).Applications_Extended.First().IssueTracking_AllowBuildMasterIssues_Indicator;
            var allowIssueSync = WebUserContext.CanPerformTask( SecuredTask.Operations_CreateOrEditIssue, applicationId: this.ApplicationId );

            // The heading with its action links is built before the view check, so an unauthorized
            // user still gets the titled container with its message.
            var container = new TitledContainer(
                new TitledContainerHeading(
                    "Issues",
                    new ActionButtonContainer(
                        new ModalHyperLink
                        {
                            Visible = allowIssueSync,
                            InnerText = "refresh external",
                            Href = SyncIssuesPage.BuildUrl( this.ApplicationId, this.ReleaseNumber )
                        },
                        " | ",
                        new ModalHyperLink
                        {
                            Visible = allowIssueCreation,
                            InnerText = "create",
                            Href = CreateOrEditIssuePage.BuildUrl( this.ApplicationId, this.ReleaseNumber, this.BuildNumber, null )
                        }
                        )
                    )
                );

            if ( !canView )
            {
                container.Controls.Add( new P( "Not authorized to view issues." ) );
                return container;
            }

            var hiddenIssueTypes = UserConfig.HiddenIssueTypes;

            var allIssues = new DB.Context( false ).Issues_GetIssues( this.ApplicationId, this.ReleaseNumber, this.BuildNumber )
                .Select(i => new {i, Hidden = hiddenIssueTypes.Contains(i.Type_Text)}).ToList();
            var issues = allIssues.Where( i => !i.Hidden ).Select( i => i.i ).ToList();
            // Each issue is paired with a hidden flag so the hidden ones can be counted. For
            // example, 5 loaded issues with 2 of a hidden type give issues.Count 3 and hidden 2.
            int hidden = allIssues.Count - issues.Count;

            if ( issues.Count == 0 )
            {
                // The message adds "package" when a build number is set. When some issues were
                // hidden it appends their count, for example "(2 issues hidden based on user
                // preferences)".
                container.Controls.Add( new P("There are no issues associated with this release", this.BuildNumber != null ? " package" : "", ".", hidden > 0 ? new I(String.Format(" ({0} issues hidden based on user preferences)", hidden)) : "") );
                return container;
            }

            var table = new Div() { IsIdRequired = false, Class = "issue-table-container" };

            container.Controls.Add( table );

            if ( this.BuildNumber != null )
            {
                // Issues are split by their original build numbers: those opened in this package,
                // those closed in it, and all the rest as open issues. An issue opened and closed
                // in the same package appears in both of the first two tabs.
                var newTab = this.CreateTab( "New in Package " + this.BuildNumber, allowIssueSync, issues.Where( i => i.OpenedOn_Original_Build_Number == this.BuildNumber ) );
                var closedTab = this.CreateTab( "Closed in Package " + this.BuildNumber, allowIssueSync, issues.Where( i => i.ClosedOn_Original_Build_Number == this.BuildNumber ) );
                var openTab = this.CreateTab( "Open Issues", allowIssueSync, issues.Where( i => i.OpenedOn_Original_Build_Number != this.BuildNumber && i.ClosedOn_Original_Build_Number != this.BuildNumber ) );

                // The tabs are ordered Open, New, Closed, whatever order they were created in.
                table.Controls.Add( new SimpleTabs( openTab, newTab, closedTab ) );
            }
            else
            {
                // With 3 of 5 issues visible in release 1.2, the heading reads "Showing 3 of 5
                // Issues in Release 1.2". With none hidden it reads "All Issues in Release 1.2".
                var singleTable = this.CreateTable(String.Format("{0} Issues in Release {1}", hidden > 0 ? String.Format("Showing {0} of {1}", issues.Count, allIssues.Count) : "All", this.ReleaseNumber), allowIssueSync, issues);
                table.Controls.Add( singleTable );
            }

            return container;
        }

        private SimpleTab CreateTab( string heading, bool canManage, IEnumerable<Issues_Extended> issues )
        {
            var table = this.CreateTable( heading, canManage, issues );
            return new SimpleTab( heading, new Div( table ) );
        }

        /// <summary>
        /// The sequence is walked once, and a flag detects an empty result. The empty message's
        /// wording depends on whether a build number is set. canManage and BuildNumber are passed
        /// on to each IssueDiv.
        /// </summary>
        private StyledTable CreateTable( string heading, bool canManage, IEnumerable<Issues_Extended> issues )
        {
            var table = new StyledTable();

            bool empty = true;
            foreach ( var issue in issues )
            {
                empty = false;
                table.Rows.Add( new StyledTableRow( new IssueDiv( issue, canManage, this.BuildNumber ) ) );
            }

            if ( empty )
            {
                var str = string.IsNullOrEmpty(this.BuildNumber) ? "associated with this release." : "in this context.";
                table.AddEmptyMessage( "There are no issues " + str );
            }

            return table;
        }
    }
}
