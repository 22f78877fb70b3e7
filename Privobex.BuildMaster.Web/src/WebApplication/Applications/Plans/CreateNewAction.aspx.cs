/*
 * Lists the action types a user may add to a plan action group, grouped by category. PreInit reads
 * the planActionGroupId query value and loads the group's plan and environment ids, which makes
 * EnvironmentId usable from that point on. Load builds a table of every registered action
 * extension and drops the types the current license leaves out. It then derives the sorted
 * category names and binds both repeaters to the same sorted view, so categories and actions come
 * out in matching order. An optional catIdx query value is copied into catIdx.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Web.UI;
using System.Web.UI.WebControls;
using Privobex.BuildMaster.Data;
using Privobex.BuildMaster.Data.Tables;
using Privobex.BuildMaster.Extensibility;
using Privobex.BuildMaster.Extensibility.Actions;
using Privobex.BuildMaster.Extensibility.Actions.Database;
using Privobex.BuildMaster.Extensibility.Actions.BuildMaster;
using Privobex.BuildMaster.Extensibility.Actions.Configuration;
using Privobex.BuildMaster.Licensing;
using Privobex.BuildMaster.Web.Controls;
using Privobex.BuildMaster.Web.Security;
using Privobex.BuildMaster.Data.Entities;

namespace Privobex.BuildMaster.Web.WebApplication.Applications.Plans
{
    [Tag("deployment-plans")]
    public class CreateNewAction : HereticalPageBase
    {
        protected int planId;
        protected int planActionGroupId;
        private int envId;
        protected Repeater rptActions;
        protected Repeater rptCategories;

        /// <summary>
        /// Gets a DataTable containing the available action types.
        /// </summary>
        private static DataTable GetActions()
        {
            //  warning: in code below, we reference columns by name, so please don't remove any columns unless you 
            //  want to fix up the referencing code.
            DataTable dtActions = new DataTable("ActionTypes");
            dtActions.Columns.Add("Action_Name", typeof(string));
            dtActions.Columns.Add("Action_Description", typeof(string));
            dtActions.Columns.Add("Category_Name", typeof(string));
            dtActions.Columns.Add("RequiresRemote_Bool", typeof(bool));
            dtActions.Columns.Add("Action_Type", typeof(Type));
            dtActions.Columns.Add("ActionType_Name", typeof(string));

            // The key is the type's full name, so two registered components with the same full
            // name would make Rows.Add throw ConstraintException.
            dtActions.PrimaryKey = new[] { dtActions.Columns[TableDefs2.ActionTypes.ActionType_Name] };

            var actions = ExtensionsManager.GetComponentsByProperties<ActionPropertiesAttribute>();
            foreach (var action in actions)
            {
                // RequiresRemote_Bool is true only for strict subclasses of RemoteActionBase,
                // because IsSubclassOf returns false for RemoteActionBase itself.
                dtActions.Rows.Add(new object[] { action.Name, action.Description, action.Properties.Category, action.ComponentType.IsSubclassOf(typeof(RemoteActionBase)), action.ComponentType, action.ComponentType.FullName });
            }

            return dtActions;

        }

        protected override int EnvironmentId
        {
            // Returns the id read in PreInit; before PreInit runs it is 0.
            get { return envId; }
        }

        protected string catIdx = string.Empty;
        protected List<string> categoryNames = new List<string>();

        public CreateNewAction()
        {
            this.PreInit += this.CreateNewAction_PreInit;
            this.Load += this.CreateNewAction_Load;
        }

        private void CreateNewAction_PreInit(object sender, EventArgs e)
        {
            this.planActionGroupId = this.parseQueryStringId("planActionGroupId")
;
            // Expects the group row to exist, and the Plan_Id and Environment_Id casts need
            // integer values in it.
            DataRow dr = StoredProcs.Plans_GetPlanActionGroup(this.planActionGroupId).ExecuteDataRow();
            this.planId = (int) dr["Plan_Id"];
            this.envId = (int) dr["Environment_Id"];
        }

        private void CreateNewAction_Load( object sender, EventArgs e )
        {
            if (!string.IsNullOrEmpty(Request.QueryString["catIdx"])) { this.catIdx = Request.QueryString["catIdx"]; }

            // get a table of action types
            var dtActions = GetActions();
            var rows = new List<DataRow>();
            List<string> removableTypes = new List<string>();

            // Each license flag that is not exactly true adds one action type's full name to the
            // list of types hidden from the picker.
            if (LicensingInformation.Instance.ChangeScriptDeployer != true)
            {
                removableTypes.Add("Privobex.BuildMaster.Extensibility.Actions.Database.PackageChangeScriptsAction");
            }

            if (LicensingInformation.Instance.ConfigFilesUnlimited != true)
            {
                removableTypes.Add("Privobex.BuildMaster.Extensibility.Actions.Configuration.DeployAllConfigurationFilesAction");
            }

            if (LicensingInformation.Instance.ChangeControls != true)
            {
                removableTypes.Add("Privobex.BuildMaster.Extensibility.Actions.BuildMaster.WaitForChangeControlsAction");
            }

            // Matching rows are gathered first and removed in a second loop, because removing from
            // Rows while enumerating it would invalidate the enumerator.
            foreach (DataRow dr in dtActions.Rows)
            {
                if (removableTypes.Contains(((Type)dr["Action_Type"]).FullName)) { rows.Add(dr); }
            }

            foreach (var row in rows) { dtActions.Rows.Remove(row); }

            // add categories
            dtActions.DefaultView.Sort = "Category_Name,Action_Name";
            // The view is sorted by category, then name, so one pass collects distinct categories
            // in alphabetical order. For example, rows in Build, Build and Database yield Build,
            // then Database.
            foreach (DataRowView drv in dtActions.DefaultView)
            {
                if (!this.categoryNames.Contains((string)drv["Category_Name"]))
                    this.categoryNames.Add((string)drv["Category_Name"]);
            }
            this.rptCategories.DataSource = this.categoryNames;
            this.rptCategories.DataBind();

            // add actions to our repeater, sorted by category and action name
            this.rptActions.DataSource = dtActions.DefaultView;
            // rptActions reuses the same sorted DefaultView, so actions follow the category order
            // shown by rptCategories.
            this.rptActions.DataBind();
        }

        protected override SecuredTask[] TasksPerformed
        {
            get
            {
                return new[] { SecuredTask.ManagePlans };
            }
        }

        /// <summary>
        /// These name constants match the table and columns that GetActions creates; GetActions
        /// uses TableDefs2 only for the primary key column.
        /// </summary>
        protected static class TableNames2
        {
            public const string ActionTypes = "ActionTypes";
        }
        protected static class TableDefs2
        {
            public static class ActionTypes
            {
                public const string Action_Name = "Action_Name";
                public const string Action_Description = "Action_Description";
                public const string RequiresRemote_Bool = "RequiresRemote_Bool";
                public const string Action_Type = "Action_Type";
                public const string ActionType_Name = "ActionType_Name";
                public const string Category_Name = "Category_Name";
            }
        }
    }
}
