/*
 * Modal web form that creates a deployable for an application or edits an existing one. It
 * captures the name, the other deployables of that application it depends on, and, when creating,
 * whether to add it to every active release. The deployable record is loaded lazily, and only when
 * a DeployableId is in the query string. The constructor sets up that load, and the security
 * check, control building, initial filling and Save handler all read the same record. OnInit
 * builds the child controls before filling them for editing, and on postback the Save handler
 * writes the deployable and its dependencies, then closes the modal.
 */
using System;
using System.Data;
using System.Linq;
using System.Web;
using System.Web.UI;
using System.Web.UI.WebControls;
using Privobex.BuildMaster.Data;
using Privobex.BuildMaster.Data.Tables;
using Privobex.BuildMaster.Web.Security;
using Privobex.BuildMaster.Web.WebApplication.Controls;
using Privobex.IO;
using Privobex.Security;
using Privobex.Web;
using Privobex.Web.Controls;
using Privobex.Web.Controls.ButtonLinks;
using Privobex.Web.Controls.Layout;
using Privobex.Web.Controls.SimpleHtml;
using Privobex.Web.HttpArgs;
using Privobex.Web.PageFree;

namespace Privobex.BuildMaster.Web.WebApplication.Pages.Applications.Deployables
{
    [ModalPage(MinimumHeight = 550, MinimumWidth = 725)]
    [CanonicalUrl("/deployables/edit")]
    [SecuredTaskRequired(BuildMasterSecuredTask.ManageDeployables)]
    internal sealed class EditDeployablePage : BuildMasterPage, ISecuredByApplication
    {
        private ValidatingTextBox txtDeployableName;
        private CheckBoxList chkDependencies;
        private PostBackButtonLink btnSave;
        private CheckBox chkAddToReleases;
        private Lazy<Data.Tables.Deployables> getDeployable;

        public EditDeployablePage()
        {
            // The lambda runs once, on the first read of Value, and later reads reuse the same
            // record; First() throws if the id matches no row.
            this.getDeployable = new Lazy<Data.Tables.Deployables>(() => this.DeployableId.HasValue ? DB.Applications_GetDeployable(this.DeployableId).First() : null);
        }

        [QueryStringArgument(IsOptional = true)]
        public int? DeployableId { get; set; }

        [QueryStringArgument(IsOptional = true)]
        public int? ApplicationId { get; set; }

        /// <summary>
        /// When editing, the application for the security check comes from the stored deployable,
        /// which takes precedence over the query string; when creating, it is the query-string
        /// ApplicationId.
        /// </summary>
        int? ISecuredByApplication.ApplicationId => this.getDeployable.Value?.Application_Id ?? this.ApplicationId;

        private bool IsEditing => this.DeployableId != null;

        public static string BuildUrl(int? applicationId, int? deployableId)
        {
            return HttpArgumentProvider.BuildUrl<EditDeployablePage>(
                Arg("ApplicationId", applicationId),
                Arg("DeployableId", deployableId)
            );
        }

        protected override void OnInit(EventArgs e)
        {
            // The text box and checkbox list must exist before their values are set below, so
            // CreateChildControls is forced to run here.
            this.EnsureChildControls();

            this.Title = this.IsEditing ? "Edit Deployable" : "Create New Deployable";

            if (this.IsEditing)
            {
                var deployable = this.getDeployable.Value;

                this.txtDeployableName.Text = deployable.Deployable_Name;

                var dependencies = DB.Applications_GetDeployableDependencies(deployable.Application_Id, this.DeployableId);

                foreach (var dependency in dependencies)
                    this.chkDependencies.Items.FindByValue(dependency.DependsOn_Deployable_Id.ToString()).Selected = true;
            }

            base.OnInit(e);
        }

        protected override void CreateChildControls()
        {
            var deployable = this.getDeployable.Value;
            // When neither the record nor the query string supplies an application, appId becomes
            // 0, and it is passed only to the variable summary.
            int appId = deployable?.Application_Id ?? this.ApplicationId ?? default;

            this.txtDeployableName = new ValidatingTextBox { Required = true, MaxLength = 50 };

            this.chkDependencies = new CheckBoxList();
            // Lists the application's deployables except the one being edited, so it cannot depend
            // on itself; when creating, DeployableId is null and nothing is excluded.
            foreach (var dep in DB.Applications_GetDeployables(deployable?.Application_Id ?? this.ApplicationId).Where(dep => dep.Deployable_Id != this.DeployableId))
                this.chkDependencies.Items.Add(new ListItem(dep.Deployable_Name, dep.Deployable_Id.ToString()));

            // Shown only when there is nothing to pick, for example when creating an application's
            // first deployable.
            var txtNoDependencies = new Div
            {
                Controls =
                {
                    new LiteralControl("There are no other deployables that can be depended upon at this time.")
                },
                Visible = this.chkDependencies.Items.Count == 0,
                Class = "subLabel"
            };

            this.chkAddToReleases = new CheckBox
            {
                Text = "Add to all active releases",
                Checked = true
            };

            this.btnSave = new PostBackButtonLink
            {
                InnerText = this.IsEditing ? "Save Deployable" : "Create New Deployable"
            };
            this.btnSave.Click += this.btnSave_Click;

            this.MainContent.Add(
                new SlimFormField("Deployable name:", this.txtDeployableName),
                new SlimFormField("Dependencies:", this.chkDependencies, txtNoDependencies),
                new SlimFormField("Options:", this.chkAddToReleases) { Visible = this.getDeployable.Value == null },
                new VariableSummary(applicationId: appId, deployableId: this.DeployableId) as System.Web.UI.Control,
                new ActionButtonContainer(this.btnSave, new CloseModalButtonLink())
            );
        }

        private void btnSave_Click(object sender, EventArgs e)
        {
            if (!this.IsValid)
                return;

            var dep = this.getDeployable.Value;
            // When creating, ApplicationId.Value throws if the query string lacks an
            // ApplicationId.
            int appId = dep?.Application_Id ?? this.ApplicationId.Value;

            // Returns the id of the created or updated deployable, which the dependency and
            // release steps below use.
            int depId = DB.Applications_CreateOrUpdateDeployable(appId, this.txtDeployableName.Text, deployableId: this.DeployableId);

            // Checked items are sent as a comma-separated list of ids, e.g. "3,7", or an empty
            // string when none are checked.
            DB.Applications_SetDeployableDependencies(depId, string.Join(",", this.chkDependencies.Items.Cast<ListItem>().Where(item => item.Selected).Select(d => d.Value).ToArray()));

            if (this.getDeployable.Value == null && this.chkAddToReleases.Checked)
            {
                //add to all appropriate releaess
                var allActiveReleases = DB.Releases_GetReleasesSlim(appId, Domains.ReleaseStatus.Active);
                // Adds the new deployable to each active release of the application, passing null
                // for the last two arguments.
                foreach (var rel in allActiveReleases)
                    DB.Releases_CreateOrUpdateReleaseDeployable(rel.Application_Id, rel.Release_Number, depId, null, null);
            }

            // Reached only after every write succeeds; invalid input returns earlier and leaves
            // the modal open.
            this.CloseModalWindow();
        }
    }
}
