/*
 * Shows one logged change-script execution, found by the scriptExecutionId query value, as a
 * details table with the execution log underneath. The base page's ApplicationId and EnvironmentId
 * come from a lazily loaded typed execution record, which is queried at most once, on the first
 * read of either property. The Load handler runs the same stored procedure again as a DataRow to
 * fill the title, the table and the log box.
 */
using System;
using System.Data;
using System.Web.UI;
using System.Web.UI.WebControls;
using Privobex.BuildMaster.Data;
using static Privobex.BuildMaster.Data.Domains;
using Privobex.BuildMaster.Data.Tables;
using Privobex.BuildMaster.Web.Controls;
using Privobex.BuildMaster.Web.Controls.Extensions;
using Privobex.BuildMaster.Web.Security;
using Privobex.Web.Controls;
using InfoBox = Privobex.BuildMaster.Web.Controls.InfoBox;

namespace Privobex.BuildMaster.Web.WebApplication.Applications.ChangeScripts
{
    [Tag( "change-scripts" )]
    [Tag( "databases" )]
    public class ScriptExecution : HereticalPageBase
    {
        protected BuildMasterStyledTable tblScriptDetails;
        protected BuildMasterStyledTable tblScriptContents;
        protected TextBox txtScriptContents;
        protected InfoBox ctlScriptDeployed;
        protected InfoBox ctlError;
        protected PlaceHolder phForm;
        protected FormFieldGroup GroupNameFieldGroup;

        private int ScriptExecutionId
        {
            get { return this.parseQueryStringId( "scriptExecutionId", false ); }
        }

        /// <summary>
        /// The factory runs on the first read of Value, so the query is deferred until the base
        /// page asks for either id, and is not rerun for later reads.
        /// </summary>
        private readonly Lazy<DatabaseChangeScriptExecutions_Extended> getExecInfo;
        public ScriptExecution()
        {
            this.getExecInfo = new Lazy<DatabaseChangeScriptExecutions_Extended>( ()=> StoredProcs.DatabaseChangeScripts_GetDatabaseChangeScriptExecution( this.ScriptExecutionId).Execute() );
            this.Load += this.ScriptExecution_Load;
        }

        public override int ApplicationId
        {
            get
            {
                return this.getExecInfo.Value.Application_Id;
            }
        }
        protected override int EnvironmentId
        {
            get
            {
                // An execution with no environment is reported as environment 0.
                return this.getExecInfo.Value.Environment_Id ?? 0;
            }
        }

        private DataRow scriptExecRow;

        private void ScriptExecution_Load( object sender, EventArgs e )
        {
            this.scriptExecRow = StoredProcs.DatabaseChangeScripts_GetDatabaseChangeScriptExecution( this.ScriptExecutionId ).ExecuteDataRow();

            this.Title = string.Format( "{0} - Database Change Script Execution Details - {1}", ApplicationContext.ApplicationName, this.scriptExecRow["Script_Name"] );

            // The Status cell shows Success only when Success_Indicator equals YN.Yes; any other
            // value, including DBNull, shows Failed.
            tblScriptDetails.AddRow()
                .AddCell( "Executed By" )
                .AddCell(
                    this.scriptExecRow["ExecutedBy_User_Name"] + " on " + WUtil.FormatUtcDateTime( (DateTime)this.scriptExecRow["ExecutedOn_Date"], DateTimeFormat.Default )
                )
                .AddRow()
                .AddCell( "Status" )
                .AddCell(
                    new StatusImg { Status = this.scriptExecRow["Success_Indicator"].Equals( YN.Yes ) ? StatusType.Success : StatusType.Failed },
                    new LiteralControl() { Text = (this.scriptExecRow["Success_Indicator"].Equals( YN.Yes )) ? " Success" : " Failed" }
                )
                .AddRow()
                .AddCell( "Release" )
                .AddCell( this.scriptExecRow["Release_Name"].ToString() )
                .AddRow()
                .AddCell( "Environment" )
                .AddCell(
                    WUtil.HtmlEncode( Util.Coalesce( this.scriptExecRow["Environment_Name"], "<em>unknown</em>" ) )
                )
                .AddRow()
                .AddCell( "Database" )
                .AddCell(
                    new SecuredLink
                    {
                        Text = this.scriptExecRow["Provider_Name"].ToString(),
                        NavigateUrl = "../Databases/Database.aspx?providerId=" + scriptExecRow["Provider_Id"].ToString(),
                        Visible = !Convert.IsDBNull( this.scriptExecRow["Provider_Id"] ),
                        Tasks = new SecuredTask[] { TaskableBuiltInTasks.ManageExecutableExtensions }
                    },
                    new LiteralControl() { Text = "<em>unknown</em>", Visible = Convert.IsDBNull( this.scriptExecRow["Provider_Id"] ) }
                );
            this.tblScriptDetails.Rows[1].Cells[0].Width = Unit.Pixel( 125 );

            // Fills the box with the execution's log text, not with the script itself.
            this.txtScriptContents.Text = this.scriptExecRow["Log_Text"].ToString();
        }

        protected override SecuredTask[] TasksPerformed
        {
            get { return new SecuredTask[] { BuiltInTasks.ViewChangeScripts }; }
        }
    }
}
