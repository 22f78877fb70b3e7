/*
 * Lets a user create a deployable for the current application or, when a DeployableId is in the
 * query string, edit one, along with its dependencies and variables. CreateChildControls builds
 * the name box, a dependency checklist of the application's other deployables and the variables
 * control. OnInit makes that happen first and then fills those controls from the stored record. On
 * save, the deployable is written and its resulting id goes to the variables control and the
 * dependency procedure. Every active release is then rewritten to include the deployable before
 * the modal closes.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Web.UI;
using System.Web.UI.WebControls;
using Privobex.BuildMaster.Data;
using static Privobex.BuildMaster.Data.Domains;
using Privobex.BuildMaster.Data.Tables;
using Privobex.BuildMaster.Web.Controls;
using Privobex.BuildMaster.Web.Security;
using Privobex.BuildMaster.Web.WebApplication.Controls;
using Privobex.BuildMaster.Web.WebApplication.Controls.CoreLayout;
using Privobex.BuildMaster.Web.WebApplication.PageFree;
using Privobex.Data;
using Privobex.Serialization;
using Privobex.Web.Controls;
using Privobex.Web.Controls.ButtonLinks;
using Privobex.Web.Controls.SimpleHtml;
using Privobex.Web.HttpArgs;
using Privobex.Web.PageFree;
using Privobex.Web.ClientResources;
using ValidatingTextBox = Privobex.Web.Controls.ValidatingTextBox;

namespace Privobex.BuildMaster.Web.WebApplication.Pages.Applications.Deployables
{
    [Tag("deployables")]
    [ApplicationCanonicalUrl("/deployables/edit")]
    [SecuredTaskRequired(SecuredTask.ManageDeployables)]
    [ModalPage]
    
    internal sealed class EditDeployableModalPage : ApplicationPageBase
    {
        private ValidatingTextBox txtDeployableName;
        private CheckBoxList chkDependencies;
        private PostBackButtonLink btnSave;
        private VariableOverview ctlVariables;

        public EditDeployableModalPage()
        {
        }

        public override PrimaryApplicationNavigationCategory? ApplicationNavigationCategory
        {
            get { return null; }
        }
        public override ResourceVersion TargetClientResourceVersion 
	    { 
		    get { return PrivobexLibCR.Versions.jq161; } 
	    }

        /// <summary>
        /// Absent for a new deployable; a value switches the page into edit mode through IsEditing
        /// and also keeps the deployable out of its own dependency list.
        /// </summary>
        [QueryStringArgument(IsOptional = true)]
        public int? DeployableId { get; set; }

        private bool IsEditing
        {
            get { return this.DeployableId != null; }
        }

        public static string BuildUrl(int applicationId, int? deployableId)
        {
            return BuildBaseUrl<EditDeployableModalPage>(applicationId, Arg("DeployableId", deployableId));
        }

        protected override void OnInit(EventArgs e)
        {
            // Controls must exist before they are filled; without this call the text box and
            // checklist would still be null here.
            this.EnsureChildControls();

            this.Page.Title = this.IsEditing ? "Edit Deployable" : "Create New Deployable";
            
            if (this.IsEditing)
            {
                // First() throws if the id matches no deployable, so edit mode needs an existing
                // id.
                Deployables_Extended existingDeployable = StoredProcs.Applications_GetDeployable(DeployableId)
                    .Execute()
                    .First();

                this.txtDeployableName.Text = existingDeployable.Deployable_Name;

                // Each stored dependency id is matched to a checkbox by its string value, so the
                // list built in CreateChildControls must already hold an item with that value.
                foreach (DeployableDependencies depDep in StoredProcs.Applications_GetDeployableDependencies(this.ApplicationId, this.DeployableId).Execute())
                    this.chkDependencies.Items.FindByValue(depDep.DependsOn_Deployable_Id.ToString()).Selected = true;
            }

            base.OnInit(e);
        }

        protected override void CreateChildControls()
        {
            var confirmationBox = new InfoBox
            {
                BoxType = InfoBox.InfoBoxTypes.Confirm,
                Visible = false,
                Controls = { new LiteralControl("This deployable will be added to all active releases.") }
            };

            // The confirmation appears only for a new deployable and only when this query returns
            // more than one row; a single row leaves it hidden.
            DataTable sbmitReleases = StoredProcs.Releases_GetReleases(this.ApplicationId, ReleaseStatus.Active, 2).ExecuteDataTable();
            if (sbmitReleases != null && sbmitReleases.Rows.Count > 1 && !this.IsEditing)
                confirmationBox.Visible = true;

            this.txtDeployableName = new ValidatingTextBox
            {
                Required = true,
                Width = Unit.Pixel(300)
            };

            this.chkDependencies = new CheckBoxList();

            // When creating, DeployableId is null and an int compared with null is never equal, so
            // every deployable is offered; when editing, only the one being edited is left out.
            foreach (Deployables_Extended dep in this.ApplicationContext.DeployablesTable.AsStrongTyped().Where(dep => dep.Deployable_Id != this.DeployableId))
                this.chkDependencies.Items.Add(new ListItem(dep.Deployable_Name, dep.Deployable_Id.ToString()));

            // Shown in place of an empty checklist, when there is no other deployable to offer.
            var noOtherDeployablesPanel = new Div
            {
                Controls = { new LiteralControl("There are no other deployables that can be depended upon at this time.") },
                Visible = (this.chkDependencies.Items.Count == 0),
                Class = "subLabel"
            };

            // Tied to the deployable-dependencies feature code, with the checklist handed over as
            // the control it disables.
            var upgradeDeployableDependenciesBox = new UpgradeOverviewSlim
            {
                PlusFeatureCode = UpgradeCodes.DeployableDependencies,
                WarningText = "The current license does not permit deployable dependencies.",
                ControlsToDisable = { this.chkDependencies }
            };

            // A new deployable has no id yet, so 0 is used until btnSave_Click assigns the real
            // one.
            this.ctlVariables = new VariableOverview 
            { 
                DeployableId = this.DeployableId ?? 0 
            };

            this.btnSave = new PostBackButtonLink
            {
                InnerText = this.IsEditing ? "Save Deployable" : "Create New Deployable",
            };
            this.btnSave.Click += new EventHandler(this.btnSave_Click);

            base.MainContent.Add(
                confirmationBox,
                
                new FormFieldGroup(
                    "Deployable Name",
                    "A Deployable represents a deployable component of an Application: e.g., a compiled executable, a website, a set of database change scripts, etc.",
                    false,
                    new StandardFormField("Deployable Name:", this.txtDeployableName)
                ),

                new FormFieldGroup(
                    "Deployable Dependencies",
                    "A deployable can depend on other deployables in order to be built/released.",
                    false,
                    new StandardFormField("Dependencies:", this.chkDependencies, noOtherDeployablesPanel, upgradeDeployableDependenciesBox)
                ),

                new FormFieldGroup(
                    "Variables", 
                    "Provide variable values for the Deployable.",
                    true,
                    new StandardFormField(string.Empty, this.ctlVariables)
                ),

                new ActionButtonContainer(
                    this.btnSave,
                    new CloseModalButtonLink()
                )
            );
        }

        private void btnSave_Click(object sender, EventArgs e)
        {
            // Stops the save when the required name box fails validation.
            if (!this.Page.IsValid)
                return;

            // DeployableId is null on create; proc.Deployable_Id is read after execution as the
            // resulting id and used for the variables, the dependencies and the releases.
            var proc = StoredProcs.Applications_CreateOrUpdateDeployable(
                this.DeployableId,
                this.ApplicationId,
                txtDeployableName.Text,
                DeployableTypes.Other
            );

            proc.ExecuteNonQuery();

            //update variables
            this.ctlVariables.DeployableId = this.DeployableId ?? proc.Deployable_Id;
            // The id must be set before UpdateVariables, or a new deployable's variables would be
            // saved against 0.
            this.ctlVariables.UpdateVariables();

            // Selected checkbox values are joined into one string, so checking items 3 and 7 sends
            // "3,7"; with none checked an empty string is sent.
            StoredProcs.Applications_SetDeployableDependencies(
                proc.Deployable_Id,
                string.Join(
                    ",",
                    this.chkDependencies.Items.Cast<ListItem>()
                    .Where(item => item.Selected)
                    .Select(d => d.Value)
                    .ToArray()
                )
            ).ExecuteNonQuery();  

            // Runs for edits as well as creates, with null rather than a number as the third
            // argument.
            foreach (Releases_Extended existingRelease in StoredProcs.Releases_GetReleases(this.ApplicationId, ReleaseStatus.Active, null).Execute())
            {
                // The release's current deployable rows, read so they can be sent back with the
                // save.
                IEnumerable<ReleaseDeployables_Extended> ccTable = StoredProcs.Releases_GetRelease(existingRelease.Application_Id, existingRelease.Release_Number).Execute().ReleaseDeployables_Extended;
                // Resaves the release with its own workflow, date, name and notes, and a
                // deployable list where any existing row for this deployable is replaced by one
                // marked Included; a release holding deployables 4 and 9, when 4 is saved, ends up
                // with 9 followed by 4 marked Included.
                StoredProcs.Releases_CreateOrUpdateRelease(
                    existingRelease.Application_Id,
                    existingRelease.Release_Number,
                    existingRelease.Workflow_Id,
                    existingRelease.Target_Date,
                    existingRelease.Release_Name,
                    existingRelease.Notes_Text,
                    Util.Deployables.GetReleaseDeployablesXml(ccTable.Where(dep => dep.Deployable_Id != proc.Deployable_Id)
                        .Concat(new[] {
                            new ReleaseDeployables_Extended 
                            {
                                Deployable_Id = proc.Deployable_Id.Value,
                                InclusionType_Code = DeployableInclusionTypes.Included
                            }
                        })
                    )
                ).ExecuteNonQuery();
            }

            this.CloseModalWindow(false);
        }
    }
}
