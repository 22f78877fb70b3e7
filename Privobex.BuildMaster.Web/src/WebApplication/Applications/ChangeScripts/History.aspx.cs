/*
 * Shows a grid of database change script executions for the current application, narrowed by a set
 * of filters. The Init handler fills the Environment and Release filter lists from stored
 * procedures. The Load handler then reads each filter's selection, passes them all to one stored
 * procedure and binds the result to the grid.
 */
using System;
using System.Data;
using Privobex.BuildMaster.Data;
using Privobex.BuildMaster.Web.Controls;
using Privobex.BuildMaster.Web.Controls.Extensions;
using Privobex.BuildMaster.Web.Security;
using Privobex.BuildMaster.Web.WebApplication.Controls;

namespace Privobex.BuildMaster.Web.WebApplication.Applications.ChangeScripts
{
    [Tag( "change-scripts" )]
    [Tag( "databases" )]
    public class History : HereticalPageBase
    {
        protected FilterString ctlFilter;
        protected StyledGridView gvChangeScripts;

        public History()
        {
            // Init runs before Load in the ASP.NET page lifecycle, so the Environment and Release
            // lists are filled before History_Load reads their selections.
            this.Init += this.History_Init;
            this.Load += this.History_Load;
            this.Title = ApplicationContext.ApplicationName + " Database Change Script Execution History";
        }

        /// <summary>
        /// Reset on each load from the current user's ViewReleases permission; it is protected so
        /// the page markup can read it.
        /// </summary>
        protected bool canViewRelease;

        private void History_Init( object sender, EventArgs e )
        {
            // Each environment becomes an item showing its name, with its id as the value that
            // History_Load parses back into a nullable int.
            foreach ( DataRow row in StoredProcs.Environments_GetEnvironments( ApplicationContext.ApplicationId ).ExecuteDataTable().Rows )
                ((ListSnippet)this.ctlFilter["Environment"]).Items.Add( new ListSnippetItem( (string)row["Environment_Name"], row["Environment_Id"].ToString() ) );

            // Each release item shows "release " followed by the release name, and its value is
            // the release number string, which is passed on as the release filter.
            foreach ( DataRow row in StoredProcs.Releases_GetReleases( ApplicationContext.ApplicationId, null, null ).ExecuteDataTable().Rows )
                ((ListSnippet)this.ctlFilter["Release"]).Items.Add( new ListSnippetItem( "release " + (string)row["Release_Name"], (string)row["Release_Number"] ) );
        }

        private void History_Load( object sender, EventArgs e )
        {
            canViewRelease = WebUserContext.Current.IsAuthorizedForTask( BuiltInTasks.ViewReleases );

            // The Count and Environment values are parsed to nullable ints, while IncludeInactive
            // is passed on as its raw string.
            int? reporting = Util.Int.ParseN( ((ListSnippet)this.ctlFilter["Count"]).SelectedItem.Value );
            string includeInactive = ((ListSnippet)this.ctlFilter["IncludeInactive"]).SelectedItem.Value;
            int? environmentFilter = Util.Int.ParseN( ((ListSnippet)this.ctlFilter["Environment"]).SelectedItem.Value );
            string releaseNumberFilter = Util.CoalesceStr( new object[] { ((ListSnippet)this.ctlFilter["Release"]).SelectedItem.Value } );
            string statusFilter = Util.CoalesceStr( new object[] { ((ListSnippet)this.ctlFilter["Status"]).SelectedItem.Value } );
           
            // The first argument is passed as null, and the query result is bound to the grid
            // straight away on each load.
            this.gvChangeScripts.DataSource = StoredProcs.DatabaseChangeScripts_GetDatabaseChangeScriptExecutions( null, this.ApplicationId, includeInactive, releaseNumberFilter, statusFilter, reporting, environmentFilter ).ExecuteDataTable();
            this.gvChangeScripts.DataBind();
        }

        protected override SecuredTask[] TasksPerformed
        {
            get { return new SecuredTask[] { BuiltInTasks.ViewChangeScriptHistory }; }
        }
    }
}
