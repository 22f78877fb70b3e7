/*
 * Lets a user grant or deny roles to directory users and groups, optionally limited to an
 * application group, application or environment. Init registers the three scope drop-downs with
 * the licensing control, and the first Load fills them and the role list from stored procedures.
 * On save, each chosen principal is classified as a user or group through the directory provider
 * taken from the providerId query string. One privilege row is then written for each selected
 * role. Finally the navigation cache is reset and the pop-up closes.
 */
using System;
using System.Data;
using System.Web;
using System.Web.UI;
using System.Web.UI.WebControls;
using Privobex.BuildMaster.Data;
using Privobex.BuildMaster.Extensibility.Providers.UserDirectory;
using Privobex.BuildMaster.Web.Controls;
using Privobex.BuildMaster.Web.Security;
using Privobex.Web.ClientResources;

namespace Privobex.BuildMaster.Web.WebApplication.Administration.Security
{
    /// <summary>
    /// Business logic associated with the Grant Privileges BuildMaster page.
    /// </summary>
    [Tag("security")]
    public class Privilege : HereticalPopUpPageBase
    {
        protected InfoBox ctlError;
        protected DirectoryBrowser ctlPrincipals;
        protected CheckBoxList chklRoles;
        protected Privobex.BuildMaster.Web.Controls.StyledCustomValidator vcst_chklRoles;
        protected DropDownList ddlGrantOrDeny;
        /// <summary>
        /// Given the scope drop-downs in Privilege_Init so that it can disable them when the
        /// scoped-privileges feature code applies.
        /// </summary>
        protected UpgradeOverviewSlim ctlLicensing;        
        protected DropDownList ddlApplicationGroup;
        protected DropDownList ddlApplication;
        protected DropDownList ddlEnvironment;
        protected Button btnSave;

        /// <summary>
        /// Parsed from the providerId query string on every access, so the browser control on first
        /// load and the provider built on save use the same id as long as the URL is unchanged.
        /// </summary>
        private int DirectoryProviderId
        {
            get { return parseQueryStringId("providerId", true); }
        }

        /// <summary>
        /// Wiring the handlers here ties them to the page lifecycle, so Privilege_Init always runs
        /// before Privilege_Load.
        /// </summary>
        public Privilege()
        {
            this.Init += this.Privilege_Init;
            this.Load += this.Privilege_Load;
        }

        /// <summary>
        /// Runs before Load, so the drop-downs are registered with the licensing control before
        /// they are filled.
        /// </summary>
        private void Privilege_Init(object sender, EventArgs e)
        {
            ctlLicensing.PlusFeatureCode = Privobex.BuildMaster.Data.Domains.UpgradeCodes.ScopedPrivileges;
            ctlLicensing.ControlsToDisable.Add(this.ddlApplication);
            ctlLicensing.ControlsToDisable.Add(this.ddlApplicationGroup);
            ctlLicensing.ControlsToDisable.Add(this.ddlEnvironment);
        }

        private void Privilege_Load(object sender, EventArgs e)
        {
            // The lists are filled only on the first request; with view state on, postbacks
            // restore the items and selections, and adding rows again would append duplicates.
            if (!IsPostBack)
            {
                ctlPrincipals.DirectoryProviderId = this.DirectoryProviderId;

                //application groups
                foreach (DataRow row in StoredProcs.ApplicationGroups_GetApplicationGroups().ExecuteDataTable().Rows)
                {
                    // The value holds the id as text; btnSave_Click parses the selected value and
                    // turns 0 into null, meaning no restriction at that level.
                    ddlApplicationGroup.Items.Add(
                        new ListItem
                        {
                            Text = row["ApplicationGroup_Name"].ToString(),
                            Value = row["ApplicationGroup_Id"].ToString()
                        }
                    );
                }

                //applications
                foreach (DataRow row in StoredProcs.Applications_GetApplications(null).ExecuteDataTable().Rows)
                {
                    ddlApplication.Items.Add(
                        new ListItem
                        {
                            Text = row["Application_Name"].ToString(),
                            Value = row["Application_Id"].ToString()
                        }
                    );
                }

                //environments
                foreach (DataRow row in StoredProcs.Environments_GetEnvironments(null).ExecuteDataTable().Rows)
                {
                    ddlEnvironment.Items.Add(
                        new ListItem
                        {
                            Text = row["Environment_Name"].ToString(),
                            Value = row["Environment_Id"].ToString()
                        }
                    );
                }
                // Role ids become checkbox values that btnSave_Click passes to int.Parse, one per
                // checked box.
                foreach (DataRow row in StoredProcs.Security_GetRoles().ExecuteDataTable().Rows)
                {
                    chklRoles.Items.Add(
                        new ListItem
                        {
                            Text = row["Role_Name"].ToString(),
                            Value = row["Role_Id"].ToString()
                        }
                    );
                }
            }
        }

        /// <summary>
        /// SelectedItem is the first checked item or null, so validation passes only when at least
        /// one role is checked.
        /// </summary>
        protected void vcst_chklRoles_ServerValidate(object sender, ServerValidateEventArgs e)
        {
            e.IsValid = chklRoles.SelectedItem != null;
        }

        protected void btnSave_Click(object sender, EventArgs e)
        {
            // The error box is hidden before validation so that a stale message from an earlier
            // postback does not remain.
            ctlError.Visible = false;
            if (!Page.IsValid)
                return;

            // A single provider instance is used to look up every principal in the loop below.
            var provider = Util.Providers.CreateProviderFromId<UserDirectoryProviderBase>(this.DirectoryProviderId);

            foreach (var princpalName in ctlPrincipals.Principals)
            {
                string principalType;
                // Users are checked first, so a name found as both user and group is stored as
                // "U"; an unknown name throws, stopping the loop after rows for earlier principals
                // have already been executed.
                if (provider.GetUser(princpalName) != null)
                    principalType = "U";
                else if (provider.GetGroup(princpalName) != null)
                    principalType = "G";
                else
                    throw new InvalidOperationException(princpalName + " is not a User or Group");

                foreach (ListItem roleItem in chklRoles.Items)
                {
                    if (roleItem.Selected)
                    {
                        // One call per principal per checked role: two principals with three roles
                        // checked give six calls, all sharing the same scope and grant-or-deny
                        // value.
                        StoredProcs.Security_AddPrivilege(
                            null,
                            princpalName,
                            principalType,
                            int.Parse(roleItem.Value),
                            int.Parse(ddlApplicationGroup.SelectedValue).NullIf(0),
                            int.Parse(ddlApplication.SelectedValue).NullIf(0),
                            int.Parse(ddlEnvironment.SelectedValue).NullIf(0),
                            ddlGrantOrDeny.SelectedValue
                        )
                        .ExecuteNonQuery();
                    }
                }
            }

            // The navigation cache is reset so that the new privileges take effect in navigation;
            // the window then closes with true.
            WebCache.ResetApplicationNavigationCache(Context);
            this.CloseWindow(true);
        }

        protected override ResourceVersion TargetClientScriptVersion
        {
            get { return Privobex.Web.ClientResources.PrivobexLibCR.Versions.jq161; }
        }

        /// <summary>
        /// Declares ManageSecuritySettings as the secured task this page performs.
        /// </summary>
        protected override SecuredTask[] TasksPerformed
        {
            get { return new SecuredTask[] { SecuredTask.ManageSecuritySettings }; }
        }
    }
}
