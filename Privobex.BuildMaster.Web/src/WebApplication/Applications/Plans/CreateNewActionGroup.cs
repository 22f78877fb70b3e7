/*
 * A pop-up page that creates a new action group in the current application and environment. It
 * offers an optional name, an optional description and a deployable. The Create button, or an
 * autoCreate=Y query string, runs a handler that checks page validity, calls
 * Plans_CreatePlanActionGroup, and closes the window. The environment name shown on the form is
 * read in PreInit from environmentId.
 */
namespace Privobex.BuildMaster.Web.WebApplication.Applications.Plans
{
    using System;
    using System.Data;
    using System.Web.UI;
    using System.Web.UI.WebControls;
    using Privobex.BuildMaster.Data;
    using static Privobex.BuildMaster.Data.Domains;
    using Privobex.BuildMaster.Data.StoredProcedures;
    using Privobex.BuildMaster.Web.Controls;
    using Privobex.Web.Controls;
    using Privobex.Web.Controls.ButtonLinks;
    using Privobex.BuildMaster.Web.Security;
    using Privobex.Web.ClientResources;

    /// <summary>
    /// Creates a new action group.
    /// </summary>
    [Tag("deployment-plans"), Tag("actions")]
    public sealed class CreateNewActionGroup : LegacyPopUpPageBase
    {
        /// <summary>
        /// Filled during PreInit and shown read-only in the Environment field.
        /// </summary>
        private string environmentName;

        public CreateNewActionGroup()
        {
            this.Title = "Create New Action Group";
            this.PreInit += (s, e) =>
                {
                    // Runs before CreateChildControls. It throws if environmentId is missing or
                    // not an integer, because EnvironmentId uses int.Parse.
                    this.environmentName = (string)StoredProcs.Environments_GetEnvironment(this.EnvironmentId).ExecuteDataRow()["Environment_Name"];
                };
        }

        protected override ResourceVersion TargetClientScriptVersion
        {
            get { return PrivobexLibCR.Versions.jq152; }
        }
        protected override int EnvironmentId
        {
            get { return int.Parse(this.Request.QueryString["environmentId"]); }
        }
        protected override SecuredTask[] TasksPerformed
        {
            get { return new[] { SecuredTask.EditPlanStructure }; }
        }

        protected override void CreateChildControls()
        {
            base.CreateChildControls();

            // MaxLength caps the name at 50 characters in the browser only. The handler passes the
            // text on unchanged.
            var txtActionGroupName = new TextBox { MaxLength = 50, Width = 300 };
            var txtActionGroupDescription = new TextBox { Width = 300, TextMode = TextBoxMode.MultiLine, Rows = 3 };
            var ddlDeployable = new DropDownList { ID = "ddlDeployable" };
            var appStoredProc = StoredProcs.Applications_GetApplication(ApplicationContext.ApplicationId);

            foreach (DataRow r in appStoredProc.ExecuteDataSet(new[] { "Applications_Extended", "Deployables_Extended" }).Tables["Deployables_Extended"].Rows)
                ddlDeployable.Items.Add(new ListItem((string)r["Deployable_Name"], r["Deployable_Id"].ToString()));

            foreach (DataRow r in StoredProcs.Applications_GetImportedDeployables(ApplicationContext.ApplicationId).ExecuteDataTable().Rows)
                ddlDeployable.Items.Add(new ListItem(string.Format("{0} (from {1})", r["Deployable_Name"], r["ImportedFrom_Application_Name"]), r["Deployable_Id"].ToString()));
            
            // The "all" entry is non-numeric. It is the value the handler sees when every
            // deployable is chosen.
            ddlDeployable.Items.Add(new ListItem("(all deployables)", "all"));
            int iDeployable = 0;
            // Only an integer deployableId preselects an item; otherwise the first deployable
            // stays selected.
            if (int.TryParse(this.Request.QueryString["deployableId"], out iDeployable))
                ddlDeployable.SelectedValue = iDeployable.ToString();

            var btnSaveChanges = new Button
            {
                Text = "Create Action Group",
                CssClass = "button"
            };
            EventHandler saveChanges = (s, e) =>
                {
                    // Page.IsValid is only meaningful after validation has run. On a normal click
                    // the button's validation does that; on the auto path Validate is called
                    // first.
                    if (!Page.IsValid)
                        return;

                    // ParseN gives a nullable id for whatever value is selected, including "all".
                    int? deployableId = Util.Int.ParseN(ddlDeployable.SelectedValue);

                    // The name and description are passed exactly as typed, so either may be
                    // empty.
                    var createActionGroup = StoredProcs.Plans_CreatePlanActionGroup(
                        null,
                        null,
                        null,
                        deployableId,
                        this.EnvironmentId,
                        this.ApplicationId,
                        null,
                        null,
                        null,
                        YN.Yes,
                        txtActionGroupName.Text,
                        txtActionGroupDescription.Text,
                        null,
                        null
                    );
                    createActionGroup.ExecuteNonQuery();

                    // The window closes right after the insert. Nothing checks the stored
                    // procedure's result first.
                    this.CloseWindow(false);
                };
            btnSaveChanges.Click += saveChanges;

            // This comparison is case-sensitive, so only "Y" triggers auto-create. It runs inside
            // CreateChildControls before the form is added, so the group is created during page
            // construction.
            if (Request.QueryString["autoCreate"] == "Y")
            {
                this.Validate();
                saveChanges(null, null);
            }

            this.MainContent.Add(
                new PageHeading { Description = "An Action Group is a set of actions to execute in order as part of a deployment plan." },
                new FormFieldGroup(
                    "Deployable",
                    "Select the deployable that this Action Group is associated with.",
                    false,
                    new StandardFormField(
                        "Execute for Deployable:",
                        ddlDeployable,
                        new StyledRequiredFieldValidator { ID = "vreq_ddlDeployable", InitialValue = "" }
                    )
                )
                {
                    // With a single deployable this group is hidden, but the dropdown still
                    // submits its selected item.
                    Visible = WUtil.Applications.HasMoreThan1Deployable(this.ApplicationId)
                },
                new FormFieldGroup(
                    "Name",
                    "An optional descriptive heading for the action group.",
                    false,
                    new StandardFormField("Name (optional):", txtActionGroupName)
                ),
                new FormFieldGroup(
                    "Description",
                    "An option description for the action group.",
                    false,
                    new StandardFormField("Description (optional):", txtActionGroupDescription)
                ),
                new FormFieldGroup(
                    "Environment",
                    "The environment associated with this action group.",
                    true,
                    new StandardFormField(string.Empty, new HtmlEncodedLiteral(this.environmentName))
                ),
                new ActionButtonContainer(
                    btnSaveChanges,
                    new CloseModalButtonLink()
                )
            );
        }
    }
}
