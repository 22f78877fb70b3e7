/*
 * Shows a modal form for creating, editing or duplicating a setup template stored in the database.
 * CreateChildControls looks up the record named by the query-string id, fills the controls from
 * it, and wires a save button whose postback callback writes the template inside one transaction.
 * In duplicate mode the save also hides the source record and points every application that names
 * the source template at the copy.
 */
using Privobex.BuildMaster.Applications;
using Privobex.BuildMaster.Data;
using Privobex.BuildMaster.Data.Tables;
using Privobex.BuildMaster.Security;
using Privobex.BuildMaster.SetupTemplates;
using Privobex.Data;
using Privobex.Security;
using Privobex.Serialization;
using Privobex.Web.Controls;
using Privobex.Web.Controls.ButtonLinks;
using Privobex.Web.Controls.Layout;
using Privobex.Web.Controls.SimpleHtml;
using Privobex.Web.HttpArgs;
using Privobex.Web.Handlers;
using Privobex.Web.PageFree;
using System;
using System.Linq;
using System.Web.UI.WebControls;

namespace Privobex.BuildMaster.Web.WebApplication.Pages.Administration.SetupTemplates
{
    /// <summary>
    /// The title set by the attribute is the create case; CreateChildControls replaces it when a
    /// record is found or when duplicating.
    /// </summary>
    [CanonicalUrl("/administration/setup-templates/edit")]
    [ModalPage]
    [PageTitle("Create Setup Template")]
    [SecuredTaskRequired(BuildMasterSecuredTask.ManageSetupTemplates)]
    internal sealed class EditSetupTemplatePage : BuildMasterSimplePage
    {
        /// <summary>
        /// Null means a new template is being created; an id with no matching row is also treated
        /// as create.
        /// </summary>
        [QueryStringArgument(IsOptional = true)]
        public int? SetupTemplateId { get; set; }
        /// <summary>
        /// Selects duplicate mode; it is forced off when no record matches the id.
        /// </summary>
        [QueryStringArgument(IsOptional = true)]
        public bool ReplaceWithNew { get; set; }

        public static string BuildUrl(int? SetupTemplateId = null, bool? ReplaceWithNew = null) => HttpArgumentProvider.BuildUrl<EditSetupTemplatePage>(Arg(nameof(SetupTemplateId), SetupTemplateId), Arg(nameof(ReplaceWithNew), ReplaceWithNew));

        protected override void CreateChildControls()
        {
            SetupTemplate template = null;
            // Compares against every stored template; when SetupTemplateId is null the int-to-null
            // comparison is false for each row, so data stays null.
            var data = DB.SetupTemplates_GetSetupTemplates().FirstOrDefault(t => t.SetupTemplate_Id == this.SetupTemplateId);
            if (data != null)
            {
                // TryCreate may give null, in which case the contents box below starts empty.
                template = SetupTemplate.TryCreate(data);
                this.Title = "Edit Setup Template";
            }
            else
            {
                // Duplicate mode reads the source record's name and id later, so it is only
                // allowed when a record was found.
                this.ReplaceWithNew = false;
            }

            var ctlError = new InfoBox("There were errors saving the setup template:") { BoxType = InfoBoxType.Error, Visible = false };
            var txtName = new ValidatingTextBox { Required = false, MaxLength = 50, Text = data?.SetupTemplate_Name };
            // Starts checked when the existing record is inactive, so saving without touching it
            // keeps it hidden.
            var chkHidden = new SimpleCheckBox { Text = "Hide from lists", Checked = data != null && !(bool)data.Active_Indicator };
            var txtContent = new ValidatingTextBox { Required = false, TextMode = TextBoxMode.MultiLine, Rows = 10, Width = Unit.Percentage(100), Text = template?.ToJson() };
            var chkReplace = new SimpleCheckBox { Text = "Hide \"" + data?.SetupTemplate_Name + "\" and update all active applications to use this template" };
            // This label is overwritten with "Duplicate" further down when ReplaceWithNew is set.
            var btnSave = new PostBackButtonLink(
                this.SetupTemplateId == null ? "Create New" : "Save",
                () =>
                {
                    try
                    {
                        using (var context = new DB.Context())
                        {
                            context.BeginTransaction();
                            // A null id is passed when duplicating, so the call writes a new row
                            // instead of overwriting the source. When editing, the name box is not
                            // shown and keeps the existing name it was filled with. Invalid JSON
                            // makes CreateFromJson throw, which skips the commit and lands in the
                            // catch below.
                            context.SetupTemplates_CreateOrUpdateSetupTemplate(
                                txtName.Text.Trim(),
                                SetupTemplate.CreateFromJson(txtContent.Text).SerializeToPersistedObjectXml(),
                                !chkHidden.Checked,
                                this.ReplaceWithNew ? null : SetupTemplateId
                            );

                            if (chkReplace.Checked)
                            {
                                // Re-saves the source with its own name and configuration but an
                                // inactive flag, which hides it.
                                context.SetupTemplates_CreateOrUpdateSetupTemplate(data.SetupTemplate_Name, data.SetupTemplate_Configuration, false, data.SetupTemplate_Id);
                                // ToList takes a snapshot of the cached applications before any of
                                // them are edited in this transaction.
                                foreach (var app in ApplicationCache.GetApplications(false).ToList())
                                {
                                    var config = ApplicationConfiguration.TryCreate(app);
                                    // Matching is by name and ignores case; an application whose
                                    // configuration cannot be parsed gives a null config and is
                                    // skipped.
                                    if (string.Equals(config?.QuickSettingsTemplateName, data.SetupTemplate_Name, StringComparison.OrdinalIgnoreCase))
                                    {
                                        config.QuickSettingsTemplateName = txtName.Text.Trim();
                                        context.Applications_EditApplication(app.Application_Id, app.Application_Name, app.Application_Description, app.ApplicationGroup_Id, null, app.BuildNumber_Scheme_Name, config.SerializeToPersistedObjectXml(), null);
                                    }
                                }
                            }

                            context.CommitTransaction();
                        }

                        // Reached only after the commit succeeds, so a failed save leaves the
                        // modal open with the error shown.
                        this.CloseModalWindow();
                    }
                    catch (Exception ex)
                    {
                        // Each failed attempt adds the exception message as its own paragraph in
                        // the error box.
                        ctlError.Controls.Add(new P(ex.Message));
                        ctlError.Visible = true;
                    }
                }
            );

            // Presets for duplicating, e.g. "Privobex.Foo" becomes "Copy-Privobex.Foo". The copy
            // is active, and the replace option starts checked.
            if (this.ReplaceWithNew)
            {
                this.Title = "Duplicate Setup Template";
                txtName.Text = "Copy-" + data.SetupTemplate_Name;
                chkHidden.Checked = false;
                chkReplace.Checked = true;
                btnSave.InnerText = "Duplicate";
            }


            // Only create and duplicate modes show the editable name; plain edits show the stored
            // name as read-only text. The "Duplicate..." button reopens this page with
            // ReplaceWithNew set.
            this.MainContent.Add(
                new ContentContainer(
                    ctlError,
                    new InfoBox(InfoBoxType.Information, new B("This is a built-in template. "), "Your edits may get reverted when you upgrade BuildMaster, so you should ", new A(BuildUrl(this.SetupTemplateId, true), "duplicate this template"), " with a custom template.")
                    {
                        // Names starting with "Privobex." are treated as built-in, and this note
                        // suggests duplicating them instead of editing them.
                        Visible = !this.ReplaceWithNew && data != null && data.SetupTemplate_Name.StartsWith("Privobex.", StringComparison.OrdinalIgnoreCase)
                    },
                    new SlimFormField("Name:", txtName) { Visible = this.SetupTemplateId == null || this.ReplaceWithNew },
                    new SlimFormField("Name:", data?.SetupTemplate_Name) { Visible = this.SetupTemplateId != null && !this.ReplaceWithNew },
                    new SlimFormField("Contents:", txtContent),
                    new SlimFormField("Options",
                        new Div(chkHidden),
                        new Div(chkReplace) { Visible = data != null && this.ReplaceWithNew }
                    ),
                    new ActionButtonContainer(
                        new LeftAlignedButtonContainer(
                            new ButtonLink(BuildUrl(this.SetupTemplateId, true), "Duplicate...") { Class = "button" }
                        ) { Visible = !this.ReplaceWithNew && this.SetupTemplateId != null },
                        btnSave,
                        new CloseModalButtonLink()
                    )
                )
            );
        }
    }
}
