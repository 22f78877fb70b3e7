/*
 * Fills a drop-down with the workflows returned for ApplicationId, filtered by the global and
 * inactive flags, and tags each item with its color in a data-color attribute. Pre-render
 * registers a client script that depends on select2, and Render follows the select element with an
 * inline call that passes the control's ClientID to that script.
 */
using System;
using System.Web.UI;
using System.Web.UI.WebControls;
using Privobex.BuildMaster.Data;
using Privobex.Web.ClientResources;
using Privobex.Web.Controls;

namespace Privobex.BuildMaster.Web.WebApplication.Controls
{
    /// <summary>
    /// Renders a workflow drop-down list, enhanced with workflow colors.
    /// </summary>
    internal sealed class WorkflowPicker : DropDownList
    {
        /// <summary>
        /// Becomes true once any row is returned; it is meaningful only after CreateChildControls
        /// has run.
        /// </summary>
        private bool hasWorkflows;

        /// <summary>
        /// Identifies the application whose workflows are listed.
        /// </summary>
        public int? ApplicationId { get; set; }

        public bool IncludeGlobal { get; set; }

        public bool IncludeInactive { get; set; }

        public bool HasWorkflows
        {
            get
            {
                // Loads the items first, so the flag reflects the query rather than its default
                // false.
                this.EnsureChildControls();
                return hasWorkflows;
            }
        }

        public int? SelectedWorkflowId
        {
            get 
            {
                return Util.Int.ParseN(this.SelectedValue);
            }
            set
            {
                // Items are loaded first so the value can match one of them. A null id gives an
                // empty string, because Nullable.ToString returns "" when there is no value.
                this.EnsureChildControls();
                this.SelectedValue = value.ToString();
            }
        }

        protected override void CreateChildControls()
        {
            base.CreateChildControls();

            // The stored procedure takes its flags as "Y" or "N" strings.
            foreach (var branch in StoredProcs.Workflows_GetWorkflows(this.ApplicationId, this.IncludeGlobal ? "Y" : "N", this.IncludeInactive ? "Y" : "N").Execute())
            {
                this.hasWorkflows = true;
                var item = new ListItem(branch.Workflow_Name, branch.Workflow_Id.ToString());
                item.Attributes.Add("data-color", branch.Color_Code);
                this.Items.Add(item);
            }
        }

        protected override void OnPreRender(EventArgs e)
        {
            base.OnPreRender(e);

            // Fixes the ID so the ClientID written in Render matches the rendered select element.
            this.EnsureID();
            this.IncludeClientResourceInPage(new JavascriptResource
            {
                ResourcePath = "~/resources/mapped/Controls/WorkflowPicker.js",
                CompatibleVersions = { PrivobexLibCR.Versions.jq171, PrivobexLibCR.Versions.jq161 },
                Dependencies = { PrivobexLibCR.select2.select2_js }
            });
        }
        protected override void Render(HtmlTextWriter writer)
        {
            base.Render(writer);

            writer.Write("<script type=\"text/javascript\">");
            // The ClientID is placed inside a single-quoted JavaScript string.
            writer.Write("$(function(){inedobmx_WorkflowPicker('" + this.ClientID + "');});");
            writer.Write("</script>");
        }
    }
}
