/*
 * Builds the modal form that creates a new raft or edits an existing one. With a valid RaftId it
 * loads the stored row, rebuilds the repository object from its persisted XML and takes the raft
 * type from that object. Without one, the type must come from the query string, as
 * SelectRaftTypePage supplies it. A type-specific editor is bound to the loaded repository or a
 * fresh one, and Save copies the editor values into a new instance of the same type before storing
 * the name, environment and serialized configuration.
 */
using System;
using System.Linq;
using Privobex.BuildMaster.Data;
using Privobex.BuildMaster.Extensibility.RaftRepositories;
using Privobex.BuildMaster.Rafts;
using Privobex.BuildMaster.Web.WebApplication.Controls.ConfigFormFields;
using Privobex.Extensibility.RaftRepositories;
using Privobex.Security;
using Privobex.Serialization;
using Privobex.Web;
using Privobex.Web.Controls;
using Privobex.Web.Controls.ButtonLinks;
using Privobex.Web.Controls.Layout;
using Privobex.Web.Controls.SimpleHtml;
using Privobex.Web.Editors;
using Privobex.Web.HttpArgs;
using Privobex.Web.PageFree;
using B = Privobex.Web.Controls.SimpleHtml.B;

using Tables = Privobex.BuildMaster.Data.Tables;
namespace Privobex.BuildMaster.Web.WebApplication.Pages.Rafts
{
    [ModalPage]
    [PageTitle("Create or Edit Raft")]
    [CanonicalUrl("/administration/rafts/edit")]
    [SecuredTaskRequired(BuildMasterSecuredTask.ManageRafts)]
    internal sealed class EditRaftPage : BuildMasterSimplePage
    {
        /// <summary>
        /// Set only when editing; when creating it is absent and RaftType must be given instead.
        /// </summary>
        [IdQueryStringArgument(IsOptional = true)]
        public RaftId RaftId { get; set; }

        [QualifiedTypeQueryStringArgument(IsOptional = true)]
        public Type RaftType { get; set; }

        public static string BuildUrl(RaftId raftId) => HttpArgumentProvider.BuildUrl<EditRaftPage>(Arg(nameof(RaftId), raftId));
        public static string BuildUrl(Type raftType) => HttpArgumentProvider.BuildUrl<EditRaftPage>(Arg(nameof(RaftType), raftType));

        protected override void CreateChildControls()
        {
            Tables.Rafts raft = null;
            RaftRepository2 raftRepo = null;
            try
            {
                if (this.RaftId.Valid)
                {
                    raft = DB.Rafts_GetRaft(this.RaftId);
                    // A null configuration marks the database-backed repository, and the save path
                    // below stores that type with a null configuration, so both sides rely on the
                    // same convention.
                    raftRepo = raft.Raft_Configuration == null 
                        ? new DatabaseRaftRepository2()
                        : (RaftRepository2)Persistence.DeserializeFromPersistedObjectXml(raft.Raft_Configuration);
                    // Replaces any RaftType from the query string, so an edit always uses the
                    // stored repository's own type.
                    this.RaftType = raftRepo.GetType();
                }

                if (this.RaftType == null)
                    throw new InvalidOperationException("RaftType not specified.");

                if (raftRepo != null)
                    this.Title = "Edit " + raftRepo.RaftName + " Raft";

                var txtName = new SimpleInput
                {
                    Required = true,
                    Value = raft?.Raft_Name,
                    Pattern = "[A-Za-z][-_A-Za-z0-9]{0,49}",
                    ServerValidate = val =>
                    {
                        // Uniqueness is checked case-insensitively against every raft except this
                        // one, so saving an existing raft under its own name, or with only its
                        // case changed, is accepted.
                        if (DB.Rafts_GetRafts().Any(r => string.Equals(r.Raft_Name, val, StringComparison.OrdinalIgnoreCase) && r.Raft_Id != this.RaftId))
                            return new ValidationResults(false, "Another raft with that name exists.");
                        return CommonNameValidator.Raft(val);
                    }
                };

                var lstEnvironments = new SelectList(
                    new[] { new SelectListItem("not environment restricted") }.Concat(
                        from e in DB.Environments_GetEnvironments()
                        select new SelectListItem(e.Environment_Name, e.Environment_Id.ToString(), e.Environment_Id == raft?.Environment_Id)
                    )
                );

                var editor = RaftRepository2Editor.GetEditor(this.RaftType, raft?.Environment_Id);
                // Activator.CreateInstance needs a public parameterless constructor on the raft
                // type.
                editor.BindToInstance(raftRepo ?? Activator.CreateInstance(this.RaftType));

                var cmdSave = new PostBackButtonLink(
                    "Save",
                    () =>
                    {
                        // A fresh instance is filled here instead of reusing raftRepo, which the
                        // finally block disposes when CreateChildControls returns.
                        using (var configurer = (RaftRepository2)Activator.CreateInstance(this.RaftType))
                        {
                            editor.WriteToInstance(configurer);
                            // Database-backed repositories are stored with a null configuration;
                            // every other type is serialized to persisted-object XML.
                            DB.Rafts_CreateOrUpdateRaft(txtName.Value, AH.ParseInt(lstEnvironments.SelectedValue), configurer is DatabaseRaftRepository2 ? null : Persistence.SerializeToPersistedObjectXml(configurer), this.RaftId);
                        }
                        this.CloseModalWindow(true);
                    }
                );

                this.MainContent.Add(
                    new InfoBox("This is the ", new B("Default"), " raft. You can rename it, but doing so will mean that you have to ",
                        "explicitly refer to plans and assets by the raft name (e.g. ", new Element("code", "raft-name::my-asset"), " instead of ", new Element("code", "my-asset"), ")."
                    )
                    {
                        BoxType = InfoBoxType.Warning,
                        Visible = RaftRepository2.DefaultName.Equals(raft?.Raft_Name, StringComparison.OrdinalIgnoreCase)
                    },
                    new SlimFormField("Name:", txtName)
                );
                this.MainContent.Add(
                    editor.EditorControl,
                    new ActionButtonContainer(
                        cmdSave,
                        new CloseModalButtonLink()
                    )
                );
            }
            finally
            {
                try
                {
                    // Any exception from Dispose is discarded so that it cannot replace an
                    // exception raised while building the page.
                    raftRepo?.Dispose();
                }
                catch
                {
                }
            }
        }
    }
}
