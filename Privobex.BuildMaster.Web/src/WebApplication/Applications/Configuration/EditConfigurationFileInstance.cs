/*
 * Pop-up page that creates a new instance of one configuration file, or edits an existing one,
 * depending on whether the instanceName query value is empty. The file id comes from the query
 * string. Init loads the file and all its instances on every request, so the name validator can
 * check against them, and fills the active templates list. Load, on the first request only, fills
 * the environments the user is authorized for and, when editing, copies the instance's values into
 * the controls. Save calls the create or update procedure and redirects to a return URL that must
 * pass a same-site check, otherwise to the file's instance list.
 */
using System;
using System.Data;
using System.Web.UI;
using Privobex.BuildMaster.Web;
using Privobex.BuildMaster.Web.Controls;
using Privobex.BuildMaster.Web.Security;
using Privobex.BuildMaster.Data;
using static Privobex.BuildMaster.Data.Domains;
using Privobex.Web.Handling;
using Privobex.BuildMaster.Web.Handlers;
using System.Web.UI.WebControls;
using Privobex.BuildMaster.Web.Controls.Plugins;
using System.Linq;

namespace Privobex.BuildMaster.Web.WebApplication.Applications.Configuration
{
    [Tag("configuration-files")]
    public class EditConfigurationFileInstance : HereticalPopUpPageBase
    {
        protected HyperLink lnkCancel;
        protected InfoBox ctlEnvironmentError;
        protected PlaceHolder ctlCreateNewConfigurationFile;
        protected FormFieldGroup FormFieldGroup1;
        protected StandardFormField StandardFormField1;
        protected DropDownList ddlEnvironments;
        protected FormFieldGroup ctlInstanceName;
        protected Privobex.Web.Controls.ValidatingTextBox txtInstanceName;
        protected StyledCustomValidator vcstUnusedInstanceName_txtInstanceName;
        protected FormFieldGroup ctlTemplate;
        protected RadioButton chkNoTemplate;
        protected RadioButton chkUseTemplate;
        protected DropDownList ddlTemplates;
        protected StyledCustomValidator vcstTemplateInstanceName;
        protected Button btnSave;

        protected override SecuredTask[] TasksPerformed
        {
            get { return new SecuredTask[] { SecuredTask.ConfigurationEdit }; }
        }

        private int ConfigurationFileId
        {
            get { return this.parseQueryStringId("configurationFileId", true); }
        }

        private string InstanceName
        {
            get
            {
                return this.Request.QueryString["instanceName"];
            }
        }

        /// <summary>
        /// Resolved on first use from the file's extended row and then kept for the rest of the
        /// request; each lazy value makes its own stored procedure call.
        /// </summary>
        System.Lazy<int> getApplicationId;
        public override int ApplicationId
        {
            get
            {
                return this.getApplicationId.Value;
            }
        }
        /// <summary>
        /// Yields 0 in create mode or when no instance matches the name; this lookup ignores case.
        /// </summary>
        System.Lazy<int> getEnvironmentId;
        protected override int EnvironmentId
        {
            get
            {
                return this.getEnvironmentId.Value;
            }
        }
        /// <summary>
        /// True when the loaded instance row is flagged as a template, or when the query string
        /// carries template=true, so create mode can be asked for a new template.
        /// </summary>
        private bool IsTemplate
        {
            get
            {
                return (instance != null && instance["Template_Indicator"].Equals("Y"))
                    || (Request.QueryString["template"] == "true");
            }
        }

        /// <summary>
        /// Set in Init and read by Load, the validators and Save; instance stays null in create
        /// mode or when no row's name equals InstanceName.
        /// </summary>
        private DataRow configFile { get; set; }
        private DataRow instance { get; set; }
        private DataTable allInstances { get; set; }

        /// <summary>
        /// A returnUrl query value is used only if IsLocalUrl accepts it; otherwise, including when
        /// it is absent, the default is this file's instance list.
        /// </summary>
        private string ReturnUrl
        {
            get
            {
                var returnUrl = Request.QueryString["returnUrl"];
                return Util.CoalesceStr(this.IsLocalUrl(returnUrl) ? returnUrl : null, "ManageConfigurationFileInstances.aspx?configurationFileId=" + ConfigurationFileId.ToString());
            }
        }

        /// <summary>
        /// Accepts a URL only when it stays on this site. Empty values, any control character and a
        /// leading whitespace character are refused at once.
        /// </summary>
        private bool IsLocalUrl(string url)
        {
            if (string.IsNullOrEmpty(url) || url.Any(char.IsControl) || char.IsWhiteSpace(url[0]))
                return false;

            Uri absolute;
            // A value that parses as absolute must be http or https and match this request's host
            // and port, ignoring case. Values starting with '/' skip this branch, so root-relative
            // paths go to the checks below.
            if (Uri.TryCreate(url, UriKind.Absolute, out absolute) && !url.StartsWith("/"))
                return (absolute.Scheme == Uri.UriSchemeHttp || absolute.Scheme == Uri.UriSchemeHttps)
                    && string.Equals(absolute.Authority, this.Request.Url.Authority, StringComparison.OrdinalIgnoreCase);

            // Forms beginning with '//', '/\' or '\' are refused because browsers can read them as
            // pointing to another host.
            if (url.StartsWith("//") || url.StartsWith("/\\") || url.StartsWith("\\"))
                return false;

            // A colon is allowed only if a '/', '?' or '#' comes before it, so it cannot be a
            // scheme separator. Example: "mailto:x" has its colon at index 6 with none of those
            // before it and is refused; "a/b:c" has '/' at index 1, before the colon at 3, and is
            // kept.
            int schemeEnd = url.IndexOf(':');
            return schemeEnd < 0 || url.IndexOfAny(new[] { '/', '?', '#' }, 0, schemeEnd) >= 0;
        }

        public EditConfigurationFileInstance()
        {
            this.getApplicationId = new Lazy<int>(() => StoredProcs.ConfigurationFiles_GetConfigurationFile(ConfigurationFileId, null).Execute().ConfigurationFiles_Extended.First().Application_Id);

            this.getEnvironmentId = new Lazy<int>(() =>
            {
                if (string.IsNullOrEmpty(this.InstanceName))
                    return 0;

                var instance = StoredProcs.ConfigurationFiles_GetConfigurationFile(ConfigurationFileId, null).Execute().ConfigurationFileInstances_Extended.FirstOrDefault(
                    i => string.Equals(i.Instance_Name, this.InstanceName, StringComparison.OrdinalIgnoreCase)
                );
                
                return instance == null ? 0 : instance.Environment_Id;
            });

            this.Init += new EventHandler(this.EditConfigurationFileInstance_Init);
            this.Load += new System.EventHandler(this.EditConfigurationFileInstance_Load);
        }

        private void EditConfigurationFileInstance_Init(object sender, EventArgs e)
        {
            // Runs on postbacks too, so the rows and the template list exist before the validators
            // and Save read them.
            var data = StoredProcs.ConfigurationFiles_GetConfigurationFile(ConfigurationFileId, global::Privobex.Data.YNIndicator.Yes)
                .ExecuteDataSet("ConfigurationFiles_Extended", "ConfigurationFileInstances_Extended");
            this.configFile = data.Tables["ConfigurationFiles_Extended"].Rows[0];
            this.allInstances = data.Tables["ConfigurationFileInstances_Extended"];

            // Exact, case-sensitive match on the name; if several rows matched, the last one would
            // be kept.
            foreach (DataRow dr in data.Tables["ConfigurationFileInstances_Extended"].Rows)
            {
                if (dr["Instance_Name"].Equals(this.InstanceName))
                {
                    this.instance = dr;
                }
            }

            // populate the templates DDL
            bool templatesExist = false;
            // Only instances flagged both as template and as active are offered as templates.
            foreach (DataRow drTemplates in allInstances.Select(string.Format("{0}='Y' AND {1}='Y'", "Template_Indicator", "Active_Indicator")))
            {
                templatesExist = true;
                this.ddlTemplates.Items.Add((string)drTemplates["Instance_Name"]);
            }
            // The template choice is hidden when there is nothing to choose or when the page
            // itself handles a template, and the name group then closes the form.
            if (!templatesExist || this.IsTemplate)
            {
                this.ctlTemplate.Visible = false;
                this.ctlInstanceName.EndGroup = true;
            }

            if (string.IsNullOrEmpty(this.InstanceName))
                this.Title = IsTemplate  ?
                    "Create New Configuration File Template"
                    : "Create New Configuration File Instance";
            else
                this.Title = IsTemplate ?
                    "Edit Configuration File Template"
                    : "Edit Configuration File Instance";
            this.lnkCancel.NavigateUrl = this.ReturnUrl;
        }

        private void EditConfigurationFileInstance_Load(object sender, System.EventArgs e)
        {
            // The environment list and field values are set only on the first request; on postback
            // the controls keep what the user entered.
            if (this.Page.IsPostBack)
                return; // < < < < < < <

            // populate the environment DDL
            foreach (DataRow drEnvironment in StoredProcs
                .Environments_GetEnvironments(this.ApplicationId)
                .ExecuteDataTable()
                .Rows
            )
                if (WebUserContext.Current.IsAuthorizedForAnyTask((int)drEnvironment["Environment_Id"], this.TasksPerformed))
                    this.ddlEnvironments.Items.Add(new ListItem((string)drEnvironment["Environment_Name"], drEnvironment["Environment_Id"].ToString()));
            // Only environments where the user holds one of this page's tasks are listed. With
            // none, the form is hidden, an error is shown, and the blank first item is never
            // added.
            if (this.ddlEnvironments.Items.Count == 0)
            {
                this.ctlCreateNewConfigurationFile.Visible = false;
                this.ctlEnvironmentError.Visible = true;
                return; // < < < < < < <
            }

            // only update the pull-down if there's something in the environment list -- otherwise we don't want to overwrite the error message
            this.ddlEnvironments.Items.Insert(0, new ListItem(""));

            // load the data from the stored proc & populate the controls
            if (!string.IsNullOrEmpty(this.InstanceName))
            {
                if (IsTemplate)
                    this.Title = "Edit Configuration File Template";
                else
                    this.Title = "Edit Configuration File Instance";
                this.btnSave.Text = "Save Changes";
                // In edit mode the name is the key passed to the update call, so its box is
                // disabled. The environment and the template choice come from the row, and a null
                // template name means no template.
                this.txtInstanceName.Text = this.instance["Instance_Name"].ToString();
                this.txtInstanceName.Enabled = false;
                this.ddlEnvironments.SelectedValue = this.instance["Environment_Id"].ToString();
                if (Convert.IsDBNull(instance["Template_Instance_Name"]))
                    this.chkNoTemplate.Checked = true;
                else
                {
                    chkUseTemplate.Checked = true;
                    ddlTemplates.SelectedValue = instance["Template_Instance_Name"].ToString();
                }
            }
        }

        /// <summary>
        /// In edit mode the name is not typed, so it always passes. In create mode the typed name
        /// is looked up in the instances loaded by Init, with single quotes doubled for the filter
        /// syntax: it's becomes 'it''s'.
        /// </summary>
        protected void vcstUnusedInstanceName_txtInstanceName_ServerValidate(object sender, ServerValidateEventArgs args)
        {
            if (!string.IsNullOrEmpty(this.InstanceName))
                args.IsValid = true;
            else
                args.IsValid =
                    this.allInstances.Select(string.Format("{0}='{1}'", "Instance_Name", this.txtInstanceName.Text.Replace("'", "''"))).Length == 0;
        }
        /// <summary>
        /// Judges only the case where a template is requested, requiring a non-empty selection;
        /// otherwise IsValid is left as it was.
        /// </summary>
        protected void vcstTemplateInstanceName_ServerValidate(object sender, ServerValidateEventArgs args)
        {
            if (this.chkUseTemplate.Checked)
                args.IsValid = !string.IsNullOrEmpty(ddlTemplates.SelectedValue);
        }

        protected void btnSave_Click(object sender, System.EventArgs e)
        {
            // Relies on the validators that ran for this postback; an invalid page simply
            // redisplays.
            if (!this.IsValid)
                return;

            // Create mode inserts a new instance, turning IsTemplate into the indicator and
            // passing the chosen template name or null. Edit mode updates by the original name and
            // carries over the row's active flag and transform code.
            if (string.IsNullOrEmpty(this.InstanceName))
                StoredProcs.ConfigurationFiles_CreateConfigurationFileInstance(
                    ConfigurationFileId,
                    this.txtInstanceName.Text,
                    int.Parse(this.ddlEnvironments.SelectedValue),
                    (global::Privobex.Data.YNIndicator)IsTemplate,
                    this.chkUseTemplate.Checked ? this.ddlTemplates.SelectedValue : null,
                    null, null
                ).ExecuteNonQuery();
            else
                StoredProcs.ConfigurationFiles_UpdateConfigurationFileInstance(
                    ConfigurationFileId,
                    this.InstanceName,
                    int.Parse(this.ddlEnvironments.SelectedValue),
                    (global::Privobex.Data.YNIndicator)instance["Active_Indicator"].ToString(),
                    chkUseTemplate.Checked? ddlTemplates.SelectedValue : null,
                    instance["TransformType_Code"] as string, null
                ).ExecuteNonQuery();

            // Goes back to the checked return URL only after the write succeeds.
            this.Response.Redirect(this.ReturnUrl);
        }

        protected void btnCancel_Click(object sender, System.EventArgs e)
        {
            // Cancel returns to the same place as Save without writing anything.
            this.Response.Redirect(this.ReturnUrl);
        }

    }
}
