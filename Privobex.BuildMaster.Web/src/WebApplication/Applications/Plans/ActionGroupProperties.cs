/*
 * Shows a modal page for editing one plan action group: its name, description, active flag,
 * predicates, default server and deployable. The group's data row is loaded by the query-string id
 * when the page is constructed, and every property below reads from that row. An edit mode,
 * derived from the row's share count and override indicator, decides the title, which save buttons
 * show and whether the inherit checkbox is offered. Each button writes through stored procedures
 * and then closes the window. Predicates travel through an HTML-encoded hidden field and are
 * parsed back by GetPredicates.
 */
namespace Privobex.BuildMaster.Web.WebApplication.Applications.Plans
{
    using System;
    using System.Data;
    using System.Web;
    using System.Web.UI;
    using System.Web.UI.HtmlControls;
    using System.Web.UI.WebControls;
    using Privobex.BuildMaster;
    using Privobex.BuildMaster.Data;
    using static Privobex.BuildMaster.Data.Domains;
    using Privobex.BuildMaster.Extensibility.Predicates;
    using Privobex.BuildMaster.Web;
    using Privobex.BuildMaster.Web.Controls;
    using Privobex.BuildMaster.Web.Security;
    using Privobex.BuildMaster.Web.WebApplication.Applications.Plans.Predicates;
    using Privobex.BuildMaster.Web.WebApplication.Controls;
    using Privobex.Web.ClientResources;
    using Privobex.Web.Controls;
    using Privobex.Web.Controls.ButtonLinks;
    using ModalHyperLink = Privobex.BuildMaster.Web.Controls.ModalHyperLink;

    [Tag("actions")]
    [Tag("deployment-plans")]
    public sealed class ActionGroupProperties : LegacyPopUpPageBase
    {
        /// <summary>
        /// Single row holding both the group's own values and the linked shared group's values (the
        /// "Plan_" columns); filled once in the constructor and read by nearly every member.
        /// </summary>
        private DataRow planRow;

        /// <summary>
        /// The row is fetched here rather than in CreateChildControls because EnvironmentId, Shared
        /// and OverridesReferenced all dereference it, so it must exist before any base-class code
        /// asks for them.
        /// </summary>
        public ActionGroupProperties()
        {
            this.Title = "Edit Action Group Properties";
            
            // Uses the planActionGroupId query-string value, so the page depends on that parameter
            // being present when it is constructed.
            this.planRow = Data.StoredProcs.Plans_GetPlanActionGroup(this.PlanActionGroupId).ExecuteDataRow();
        }
        
        #region Properties

        protected override ResourceVersion TargetClientScriptVersion
        {
            get
            {
                return Privobex.Web.ClientResources.PrivobexLibCR.Versions.jq161;
            }
        }
        /// <summary>
        /// Only the plan-management task is declared, so the same right covers saving shared groups
        /// and saving single-instance overrides.
        /// </summary>
        protected override SecuredTask[] TasksPerformed
        {
            get 
            {
                return new SecuredTask[] { SecuredTask.Plans_Manage };
            }
        }
        /// <summary>
        /// Taken from the loaded row rather than from the query string, so the environment always
        /// matches the action group being edited.
        /// </summary>
        protected override int EnvironmentId
        {
            get
            {
                return (int)this.planRow["Environment_Id"];
            }
        }
        private int PlanActionGroupId
        {
            get
            {
                return this.parseQueryStringId("planActionGroupId");
            }
        }
        /// <summary>
        /// A count above one means more than one plan instance points at the same action group; for
        /// example, a count of 2 gives true, and a count of 1 gives false.
        /// </summary>
        private bool Shared
        {
            get
            {
                return (int)this.planRow["Plan_ActionGroup_Count"] > 1;
            }
        }
        /// <summary>
        /// Compares the raw column value with the string "Y", so any other value, including DBNull,
        /// reads as not overridden.
        /// </summary>
        private bool OverridesReferenced
        {
            get
            {
                return this.planRow["OverridesReferenced_Indicator"].Equals("Y");
            }
        }

        /// <summary>
        /// The override check comes first, so a group with the override indicator set is
        /// SharedOverridden even when its share count is 1; only a non-overridden group with a
        /// count above one is SharedInherited.
        /// </summary>
        private ActionGroupPropertiesEditMode EditMode
        {
            get
            {
                if (this.OverridesReferenced)
                    return ActionGroupPropertiesEditMode.SharedOverridden;
                else if (this.Shared)
                    return ActionGroupPropertiesEditMode.SharedInherited;
                else
                    return ActionGroupPropertiesEditMode.Independent;
            }
        }

        /// <summary>
        /// Independent: one instance, which is edited directly. SharedInherited: several instances
        /// that use the shared values. SharedOverridden: this instance keeps its own values apart
        /// from the shared group.
        /// </summary>
        private enum ActionGroupPropertiesEditMode
        {
            Independent,
            SharedInherited,
            SharedOverridden
        }

        #endregion

        protected override void CreateChildControls()
        {
            base.CreateChildControls();

            // Replaces the constructor's title; the "Shared" wording appears only when the group
            // is shared and this instance has no override of its own.
            this.Title = this.Shared && !this.OverridesReferenced ? "Edit Shared Action Group Properties" : "Edit Action Group Properties";

            // A row with a null server id maps to the "(no default)" item because the as-cast
            // yields null rather than throwing.
            var ddlServer = new ServerPicker
            {
                DefaultNullItem = new ListItem("(no default)", ""),
                SelectedServerId = this.planRow["PlanActionGroup_Server_Id"] as int?
            };
            var txtActionGroupName = new TextBox { MaxLength = 50, Width = 300, Text = this.planRow["ActionGroup_Name"].ToString() };
            var txtActionGroupDescription = new TextBox { Width = 300, Rows = 3, TextMode = TextBoxMode.MultiLine, Text = this.planRow["ActionGroup_Description"].ToString() };
            // The empty-valued first item stands for no specific deployable; the application's own
            // deployables follow it, then imported ones labelled with their source application.
            var ddlDeployable = new DropDownList();
            ddlDeployable.Items.Add(new ListItem("(all deployables)", ""));
            foreach (DataRow r in ApplicationContext.DeployablesTable.Rows)
                ddlDeployable.Items.Add(new ListItem((string)r["Deployable_Name"], r["Deployable_Id"].ToString()));
            foreach (DataRow r in Data.StoredProcs.Applications_GetImportedDeployables(ApplicationContext.ApplicationId).ExecuteDataTable().Rows)
                ddlDeployable.Items.Add(new ListItem(string.Format("{0} (from {1})", r["Deployable_Name"], r["ImportedFrom_Application_Name"]), r["Deployable_Id"].ToString()));
            // A selection is made only when the row names a deployable; otherwise the dropdown
            // stays on the "(all deployables)" item.
            if (!this.planRow["Deployable_Id"].Equals(DBNull.Value))
                ddlDeployable.SelectedValue = this.planRow["Deployable_Id"].ToString();
            var chkActive = new CheckBox { Text = "Active", Checked = (string)this.planRow["Active_Indicator"] == YN.Yes };
            // Holds the predicate XML HTML-encoded; GetPredicates decodes it on save, so the
            // encoding here and the decoding there must stay paired.
            var hdnPredicates = new HiddenField
            {
                ID = "hdnPredicates",
                Value = HttpUtility.HtmlEncode(this.planRow["Predicate_Configuration"].ToString())
            };
            // Opens the predicate editor with the current XML URL-encoded into the query string;
            // the fixed ID gives the control a stable name across postbacks.
            var btnPredicates = new ModalHyperLink
            {
                ImageUrl = "/Resources/Images/Icons/smallediticon.svg",
                ImageLocation = ModalHyperLink.ImageLocations.LeftWithText,
                Text = "Edit Predicates...",
                NavigateUrl = WUtil.RoutedUrl<Predicates.Overview>(
                    "planActionGroupId=" + this.PlanActionGroupId, 
                    "predicateConfiguration=" + HttpUtility.UrlEncode(this.planRow["Predicate_Configuration"].ToString())),
                UpdateOnClose = this,
                ID = "btnPredicates"
            };
            // Defaults to a fixed message and is replaced by a rendered tree only when the row
            // holds predicate XML.
            Control ctlPredicateTree = new HtmlGenericControl("span") { InnerText = "This action group will always execute when active." };
            if (!Convert.IsDBNull(this.planRow["Predicate_Configuration"]))
                ctlPredicateTree = WUtil.Plans.BuildPredicateDisplayTree((PredicateBase)Util.Persistence.DeserializeFromPersistedObjectXml(this.planRow["Predicate_Configuration"].ToString()));
            
            // Hidden in SharedOverridden mode, so an overridden instance can only save its own
            // copy and cannot push values to the shared group.
            var btnSave = new Button
            {
                Text = this.GetSaveBasePlanButtonText(),
                CssClass = "button",
                Visible = this.EditMode != ActionGroupPropertiesEditMode.SharedOverridden
            };
            // Writes the name, description, active flag and predicates to the shared action group
            // through Plan_Id. It then clears this instance's override flag with nulls for its own
            // values, keeping only the server and deployable choices.
            btnSave.Click += (s, e) =>
            {
                if (!this.IsValid)
                    return;

                // Reads the hidden field at click time, so any predicate value posted back with
                // the form is what gets saved.
                var predicates = GetPredicates(hdnPredicates.Value);

                // The predicate is passed twice: as persisted XML and as its ToString text. Both
                // are null when GetPredicates finds no predicates.
                StoredProcs.Plans_UpdateActionGroup(
                    (int)this.planRow["Plan_Id"], 
                    chkActive.Checked ? YN.Yes : YN.No,
                    txtActionGroupName.Text,
                    txtActionGroupDescription.Text,
                    (predicates != null) ? Util.Persistence.SerializeToPersistedObjectXml(predicates) : null,
                    (predicates != null) ? predicates.ToString() : null
                ).ExecuteNonQuery();

                StoredProcs.Plans_UpdatePlanActionGroup(
                    (int)this.planRow["PlanActionGroup_Id"],
                    YN.No,
                    null,
                    null,
                    null,
                    null,
                    null,
                    ddlServer.SelectedServerId,
                    Util.Int.ParseN(ddlDeployable.SelectedValue)
                ).ExecuteNonQuery();

                this.CloseWindow(false);
            };

            // Shown in both shared modes; in Independent mode the Save button alone is enough
            // because there is no shared group to diverge from.
            var btnOverride = new Button
            {
                Text = "Save Changes to this Action Group Only",
                CssClass = "button",
                Visible = this.EditMode != ActionGroupPropertiesEditMode.Independent
            };
            // Sets the override flag to Yes and stores every value on this plan action group only,
            // leaving the shared group untouched.
            btnOverride.Click += (s, e) =>
            {
                if (!this.IsValid)
                    return;

                var predicates = GetPredicates(hdnPredicates.Value);

                StoredProcs.Plans_UpdatePlanActionGroup(
                    this.PlanActionGroupId,
                    YN.Yes,
                    chkActive.Checked ? YN.Yes : YN.No,
                    txtActionGroupName.Text,
                    txtActionGroupDescription.Text,
                    (predicates != null) ? Util.Persistence.SerializeToPersistedObjectXml(predicates) : null,
                    (predicates != null) ? predicates.ToString() : null,
                    ddlServer.SelectedServerId,
                    Util.Int.ParseN(ddlDeployable.SelectedValue)
                ).ExecuteNonQuery();

                this.CloseWindow(false);
            };

            // Starts hidden and becomes visible only through the inherit checkbox handler below.
            var btnInherit = new Button
            {
                Text = "Inherit From Shared Action Group",
                CssClass = "button",
                Visible = false
            };
            // Clears the override and its stored values so this instance falls back to the shared
            // group. Unlike the other buttons, it does not check page validity.
            btnInherit.Click += (s, e) =>
            {
                StoredProcs.Plans_UpdatePlanActionGroup(
                    this.PlanActionGroupId,
                    YN.No,
                    null,
                    null,
                    null,
                    null,
                    null,
                    ddlServer.SelectedServerId,
                    Util.Int.ParseN(ddlDeployable.SelectedValue)
                ).ExecuteNonQuery();
                this.CloseWindow(false);
            };

            // Starts checked only in SharedInherited mode; AutoPostBack makes each toggle post
            // back so the handler below can swap the form's values and button visibility.
            var chkInherit = new CheckBox
            {
                Text = "Inherit Linked Action Group Settings",
                Checked = this.EditMode == ActionGroupPropertiesEditMode.SharedInherited,
                AutoPostBack = true
            };
            // Checking the box loads the shared group's values from the "Plan_" columns and locks
            // the fields. Unchecking restores this instance's own values and unlocks them. Each
            // branch also swaps the Override and Inherit buttons.
            chkInherit.CheckedChanged +=
                (s, e) =>
                {
                    if (chkInherit.Checked)
                    {
                        // fill in fields with parent values, don't allow edit
                        txtActionGroupName.Text = this.planRow["Plan_ActionGroup_Name"].ToString();
                        txtActionGroupDescription.Text = this.planRow["Plan_ActionGroup_Description"].ToString();
                        chkActive.Checked = this.planRow["Plan_Active_Indicator"].Equals("Y");
                        ctlPredicateTree = new LiteralControl("This action group will always execute when active.");
                        if (!Convert.IsDBNull(this.planRow["Plan_Predicate_Configuration"]))
                            ctlPredicateTree = WUtil.Plans.BuildPredicateDisplayTree((PredicateBase)Util.Persistence.DeserializeFromPersistedObjectXml(this.planRow["Plan_Predicate_Configuration"].ToString()));

                        // The fields are disabled because inheriting means the shared values
                        // apply; btnInherit is the only save path left while checked.
                        txtActionGroupName.Enabled = false;
                        txtActionGroupDescription.Enabled = false;
                        chkActive.Enabled = false;
                        btnPredicates.Visible = false;
                        btnInherit.Visible = true;
                        btnOverride.Visible = false;
                    }
                    else
                    {
                        // reset user-configured values, allow edit
                        txtActionGroupName.Text = this.planRow["ActionGroup_Name"].ToString();
                        txtActionGroupDescription.Text = this.planRow["ActionGroup_Description"].ToString();
                        chkActive.Checked = this.planRow["Active_Indicator"].Equals("Y");
                        ctlPredicateTree = new LiteralControl("This action group will always execute if active.");
                        if (!Convert.IsDBNull(this.planRow["Predicate_Configuration"]))
                            ctlPredicateTree = WUtil.Plans.BuildPredicateDisplayTree((PredicateBase)Util.Persistence.DeserializeFromPersistedObjectXml(this.planRow["Predicate_Configuration"].ToString()));

                        txtActionGroupName.Enabled = true;
                        txtActionGroupDescription.Enabled = true;
                        chkActive.Enabled = true;
                        btnPredicates.Visible = true;
                        btnOverride.Visible = true;
                        btnInherit.Visible = false;
                    }
                };

            // Applied to whichever control was chosen above, the fixed message or the built tree.
            ctlPredicateTree.ID = "ctlPredicateTree";

            // The inherit group appears only for overridden instances, and the deployable group
            // only when the application has more than one deployable; the other groups always
            // render.
            this.MainContent.Add
            (
                new PageHeading { Description = "This page allows specification of additional Action Group settings." + (this.Shared ? " This Action Group has been shared and has multiple instances in BuildMaster." : "") },

                new FormFieldGroup
                (
                    "Inherit From Parent",
                    "Check this box if this action group should inherit properties of its parent.",
                    false,
                    new StandardFormField(
                        "",
                        chkInherit
                    )
                )
                {
                    Visible = this.EditMode == ActionGroupPropertiesEditMode.SharedOverridden
                },

                new FormFieldGroup
                (
                    "Deployable",
                    "Select the deployable that this Action Group is associated with. The Action Group will only execute if this deployable is included in the release.",
                    false,
                    new StandardFormField("Execute for Deployable:", ddlDeployable)
                )
                {
                    Visible = WUtil.Applications.HasMoreThan1Deployable(this.ApplicationId)
                },

                new FormFieldGroup
                (
                    "Default Server",
                    "Select the default server that any actions in this group set to run on the BuildMaster server will be proxied to instead.",
                    false,
                    new StandardFormField("Server:", ddlServer)
                ),

                new FormFieldGroup
                (
                    "Name",
                    "An optional title for the action group.",
                    false,
                    new StandardFormField(
                        "Name (optional):",
                        txtActionGroupName
                    )
                ),

                new FormFieldGroup
                (
                    "Description",
                    "An optional brief description of the action group.",
                    false,
                    new StandardFormField(
                        "Description (optional):",
                        
                        txtActionGroupDescription
                    )
                ),

                new FormFieldGroup
                (
                    "Predicates",
                    "Predicates determine the circumstances in which an Action Group will execute, such as \"a variable must be set to a specific value\". By default, all actions in an Action Group will execute if the group is marked active and it's associated deployable is included in the release.",
                    false,
                    new StandardFormField
                    (
                        "",
                        ctlPredicateTree,
                        btnPredicates,
                        hdnPredicates
                    )
                ),

                new FormFieldGroup
                (
                    "Active",
                    "If this box is not checked, this action group will be considered disabled and will not be executed.",
                    true,
                    new StandardFormField(
                        "",
                        chkActive
                    )
                ),

                new ActionButtonContainer(btnSave, btnOverride, btnInherit, new CloseModalButtonLink())
            );
        }

        /// <summary>
        /// Turns the hidden field's value into a predicate, or returns null when there is nothing
        /// to save, so callers store null columns instead of an empty group.
        /// </summary>
        private static PredicateBase GetPredicates(string encodedPredicate)
        {
            if (string.IsNullOrEmpty(encodedPredicate))
                return null;

            // The value is HTML-decoded first because it was HTML-encoded when the hidden field
            // was filled. The cast to GroupPredicateBase throws for any XML whose root is not a
            // group.
            var predicate = (GroupPredicateBase)Util.Persistence.DeserializeFromPersistedObjectXml(HttpUtility.HtmlDecode(encodedPredicate));
            // The root must be an AND group; any other group type stops the save with an exception
            // rather than being stored.
            if (!(predicate is AndGroupPredicate))
                throw new InvalidOperationException("The first predicate should always be an AndGroupPredicate");
            // An AND group with no children imposes no condition, so it is treated the same as
            // having no predicates at all.
            if (predicate.Predicates == null || predicate.Predicates.Length == 0)
                return null;

            return predicate;
        }
        /// <summary>
        /// Labels the Save button after its effect: in either shared mode it writes to the shared
        /// group, so the label says all shared plans change.
        /// </summary>
        private string GetSaveBasePlanButtonText()
        {
            switch (this.EditMode)
            {
                case ActionGroupPropertiesEditMode.Independent:
                    return "Save";

                case ActionGroupPropertiesEditMode.SharedInherited:
                case ActionGroupPropertiesEditMode.SharedOverridden:
                    return "Save All Shared Plans";

                // Reached only if a new edit mode is added without a label here.
                default:
                    throw new InvalidOperationException();
            }

        }
    }
}
