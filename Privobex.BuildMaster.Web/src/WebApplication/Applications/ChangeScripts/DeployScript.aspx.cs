/*
 * Shows one database change script and runs it against a database provider the user picks. On each
 * request the Load handler fetches the script row by its query-string id and fills the breadcrumb,
 * title, details table and script text. On the first request it also lists the providers the user
 * may execute scripts with. The deploy click, which runs after Load, reuses that row and opens a
 * provider proxy. It checks that the database is initialized and runs the script. It then logs the
 * outcome and redirects to the execution record, unless the result is Skipped.
 */
using System;
using System.Data;
using System.Web.UI.WebControls;
using Privobex.BuildMaster.Data;
using static Privobex.BuildMaster.Data.Domains;
using Privobex.BuildMaster.Extensibility.Providers.Database;
using Privobex.BuildMaster.Proxies;
using Privobex.BuildMaster.Web.Controls;
using Privobex.BuildMaster.Web.Controls.Extensions;
using Privobex.BuildMaster.Web.WebApplication.Pages.Applications;
using Privobex.BuildMaster.Web.WebApplication.Pages.Applications.ChangeScripts;
using Privobex.BuildMaster.Web.Security;
using Privobex.BuildMaster.Web.WebApplication.Controls;
using Privobex.Web.Controls;
using InfoBox = Privobex.BuildMaster.Web.Controls.InfoBox;
using ScriptPage = Privobex.BuildMaster.Web.WebApplication.Pages.Applications.ChangeScripts.ChangeScriptPage;

namespace Privobex.BuildMaster.Web.WebApplication.Applications.ChangeScripts
{
    [Tag( "change-scripts" )]
    [Tag( "databases" )]
    public class DeployScript : HereticalPageBase
    {
        /// <summary>
        /// Set by the Load handler on every request, so the deploy handler, which runs later in the
        /// same request, can read it.
        /// </summary>
        private DataRow scriptRow;

        private int ScriptId
        {
            get { return this.parseQueryStringId( "scriptId", false ); }
        }

        protected Breadcrumb ctlBreadcrumb;
        protected InfoBox ctlScriptSkipped;
        protected InfoBox ctlNotInitialized;
        protected BuildMasterStyledTable tblScriptDetails;
        protected BuildMasterStyledTable tblScriptContents;
        protected TextBox txtScriptContents;
        protected BuildMasterStyledTable tblExecute;
        protected FormFieldGroup ctl;
        protected StandardFormField StandardFormField1;
        protected DropDownList ddlDatabaseProvider;
        protected StyledRequiredFieldValidator vreq_ddlDatabaseProvider;
        protected Button btnDeploy;

        public DeployScript()
        {
            this.Load += this.DeployScript_Load;
        }

        private void DeployScript_Load( object sender, EventArgs e )
        {
            // Runs on postbacks too, because the deploy handler needs this row and it is not kept
            // between requests.
            this.scriptRow = StoredProcs.DatabaseChangeScripts_GetChangeScript( this.ScriptId ).ExecuteDataRow();

            this.ctlBreadcrumb.Add( ApplicationContext.ApplicationName, ApplicationOverviewPage.BuildUrl( ApplicationId ));
            this.ctlBreadcrumb.Add( "Change Scripts", ChangeScriptsOverviewPage.BuildUrl( ApplicationId ) );
            this.ctlBreadcrumb.Add( this.scriptRow["Script_Name"].ToString(),  ScriptPage.BuildUrl( ApplicationId, ScriptId ));
            // Final crumb for the current page, so it gets an empty URL.
            this.ctlBreadcrumb.Add( "Execute", string.Empty );

            this.Title = string.Format( "Execute {0} Database Change Script - {1}", ApplicationContext.ApplicationName, this.scriptRow["Script_Name"] );

            this.tblScriptDetails.AddRow()
                .AddCell( "Release" )
                .AddCell( this.scriptRow["Release_Name"].ToString() )
                .AddRow()
                .AddCell( "Deployable" )
                .AddCell( this.scriptRow["Deployable_Name"].ToString() );
            this.tblScriptDetails.Rows[1].Cells[0].Width = Unit.Pixel( 125 );

            this.txtScriptContents.Text = this.scriptRow["Script_Text"].ToString();

            // Filled only on the first request, so a postback does not add the providers a second
            // time.
            if ( !this.IsPostBack )
            { 
                foreach ( DataRow row in StoredProcs.DatabaseChangeScripts_GetDatabaseProviders( this.ApplicationId, null).ExecuteDataTable().Rows)
                {
                    // Permission is checked against each provider row's environment, and only
                    // providers in environments where the user may execute change scripts are
                    // listed.
                    if ( WebUserContext.Current.IsAuthorizedForTask( SecuredTask.ChangeScript_Execute, (int)row["Environment_Id"]))
                        this.ddlDatabaseProvider.Items.Add( new ListItem( row["Provider_Name"].ToString(), row["Provider_Id"].ToString()));
                }
            }
        }
        protected void btnDeploy_Click( object sender, EventArgs e )
        {
            // Stops here when the required-field validator for the provider list has failed.
            if ( !this.Page.IsValid )
                return;

            ExecutionResult result;
            // Each list item's value holds the provider id.
            using ( var prov = Util.Proxy.CreateProviderProxy( int.Parse(ddlDatabaseProvider.SelectedValue ) ) )
            {
                // Held as dynamic, so the calls below are bound at run time.
                dynamic changeScriptExecuter = prov.TryGetService<IChangeScriptProvider>();
                try
                {
                    // Any failure in this block, including a false result or a failing call, shows
                    // the not-initialized notice and ends the click without logging anything.
                    if ( !changeScriptExecuter.IsDatabaseInitialized() )
                        throw new Exception();

                    ctlNotInitialized.Visible = false;
                }
                catch
                {
                    this.ctlNotInitialized.Visible = true;
                    return;
                }

                try
                {
                    // An inactive script throws here, so the catch below turns it into a Failed
                    // result that is still logged.
                    if ( this.scriptRow["Active_Indicator"].Equals( YN.No ) )
                        throw new InvalidOperationException( "ChangeScript is marked inactive and cannot be executed." );

                    result = changeScriptExecuter.ExecuteChangeScript( (long)scriptRow["Numeric_Release_Number"], (int)scriptRow["Script_Id"], (string)scriptRow["Script_Name"], (string)scriptRow["Script_Text"] );
                }
                catch ( Exception ex )
                {
                    // Any exception becomes a Failed result whose log holds the full exception
                    // text, so the attempt is still recorded and redirected to.
                    result = new ExecutionResult( ExecutionResult.Results.Failed, "An unexpected error occured while executing the script:" + ex.ToString() );
                }
            }

            // A Skipped result is neither logged nor redirected, and only the skipped notice is
            // shown.
            if ( result.Result != ExecutionResult.Results.Skipped )
            {
                // The success flag is Yes only for Success, so every other result that is not
                // Skipped is recorded as No.
                var logExecution = StoredProcs.DatabaseChangeScripts_LogExecution(
                    (int)scriptRow["Script_Id"],
                    result.Result == ExecutionResult.Results.Success ? YN.Yes : YN.No,
                    result.Log,
                    null,
                    int.Parse( this.ddlDatabaseProvider.SelectedValue ),
                    null
                );
                // ScriptExecution_Id is read from this call object only after it has been
                // executed.
                logExecution.ExecuteNonQuery();

                Response.Redirect(
                   "ScriptExecution.aspx?scriptExecutionId="
                   + logExecution.ScriptExecution_Id.ToString()
                );
            }
            else 
            {
                this.ctlScriptSkipped.Visible = true;
            }
        }
        /// <summary>
        /// Declares the execute-change-script task as the secured task this page performs.
        /// </summary>
        protected override SecuredTask[] TasksPerformed
        {
            get { return new SecuredTask[] { SecuredTask.ChangeScript_Execute }; }
        }
    }
}
