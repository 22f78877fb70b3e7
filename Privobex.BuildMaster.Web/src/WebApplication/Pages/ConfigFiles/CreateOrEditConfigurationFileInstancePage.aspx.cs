/*
 * A modal page for creating or editing a configuration file instance or template. The query string
 * names the file, an optional instance name (edit mode when present) and whether a template is
 * being created. The application and environment ids exposed to the security interfaces come from
 * lazy lookups. CreateChildControls loads the file and its instances again, builds the form with
 * fields shown or hidden by template state, and the Save handler creates or updates through the
 * database, then closes the modal with a result object for the caller.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Web.UI;
using Privobex.BuildMaster.Data;
using static Privobex.BuildMaster.Data.Domains;
using Privobex.BuildMaster.Data.Tables;
using Privobex.BuildMaster.Web.Security;
using Privobex.Data;
using Privobex.Security;
using Privobex.Web.Controls;
using Privobex.Web.Controls.ButtonLinks;
using Privobex.Web.Controls.Layout;
using Privobex.Web.HttpArgs;
using Privobex.Web.PageFree;

namespace Privobex.BuildMaster.Web.WebApplication.Pages.ConfigFiles
{
    [ModalPage(Width = 640, MinimumHeight = 300)]
    [CanonicalUrl("/applications/configuration-files/edit-instance")]
    [SecuredTaskRequired(BuildMasterSecuredTask.ManageConfigurationFiles)]
    internal sealed class CreateOrEditConfigurationFileInstancePage : BuildMasterSimplePage, ISecuredByApplication, ISecuredByEnvironment
    {
        /// <summary>
        /// Lazy so that the file lookup runs only when a security interface reads it; both fields
        /// share one underlying query.
        /// </summary>
        private readonly Lazy<ConfigurationFiles_Extended> getConfigFile;
        private readonly Lazy<IEnumerable<ConfigurationFileInstances_Extended>> getInstances;

        public CreateOrEditConfigurationFileInstancePage()
        {
            // One shared query result feeds both lazies, so reading ApplicationId and
            // EnvironmentId queries the file at most once. This lookup is separate from the one
            // CreateChildControls makes.
            var getConfigInfo = new Lazy<DB.Outputs.ConfigurationFiles_GetConfigurationFile>(() => DB.ConfigurationFiles_GetConfigurationFile(this.ConfigurationFileId, null));
            // First() throws when the query returns no file for ConfigurationFileId.
            this.getConfigFile = new Lazy<ConfigurationFiles_Extended>(() => getConfigInfo.Value.ConfigurationFiles_Extended.First());
            this.getInstances = new Lazy<IEnumerable<ConfigurationFileInstances_Extended>>(() => getConfigInfo.Value.ConfigurationFileInstances_Extended);
        }

        [QueryStringArgument]
        public int ConfigurationFileId { get; set; }
        [QueryStringArgument(IsOptional = true)]
        public string InstanceName { get; set; }
        [YNQueryStringArgument(IsOptional = true)]
        public bool? CreateTemplateInstance { get; set; }

        int? ISecuredByApplication.ApplicationId => this.getConfigFile.Value.Application_Id;
        int? ISecuredByEnvironment.EnvironmentId
        {
            get
            {
                // With no instance name the page is in create mode and there is no instance whose
                // environment could be checked.
                if (string.IsNullOrEmpty(this.InstanceName))
                    return null;

                // Names match case-insensitively, the same way CreateChildControls finds the
                // instance. FirstOrDefault yields the default when no instance has that name.
                return this.getInstances.Value
                    .Where(i => string.Equals(i.Instance_Name, this.InstanceName, StringComparison.OrdinalIgnoreCase))
                    .Select(i => i.Environment_Id)
                    .FirstOrDefault();
            }
        }

        /// <summary>
        /// Builds the edit URL for one instance. The Save handler also uses it to give the caller
        /// an edit link for a newly created instance.
        /// </summary>
        public static string BuildUrl(int configurationFileId, string instanceName)
        {
            return HttpArgumentProvider.BuildUrl<CreateOrEditConfigurationFileInstancePage>(Arg(nameof(ConfigurationFileId), configurationFileId), Arg(nameof(InstanceName), instanceName));
        }
        /// <summary>
        /// Builds a create URL; passing true opens the page in template mode.
        /// </summary>
        public static string BuildUrl(int configurationFileId, bool createTemplateInstance)
        {
            return HttpArgumentProvider.BuildUrl<CreateOrEditConfigurationFileInstancePage>(Arg(nameof(ConfigurationFileId), configurationFileId), Arg(nameof(CreateTemplateInstance), createTemplateInstance));
        }

        protected override void CreateChildControls()
        {
            var configInfo = DB.ConfigurationFiles_GetConfigurationFile(this.ConfigurationFileId, Privobex.Data.YNIndicator.True);
            var configFile = configInfo.ConfigurationFiles_Extended.First();
            // Starts from the query argument but is overwritten from the stored instance in edit
            // mode, so editing ignores CreateTemplateInstance.
            bool isTemplate = this.CreateTemplateInstance == true;
            // Decides whether the "Use template" field is shown and whether a template name is
            // saved at all.
            bool hasTemplates = configInfo.ConfigurationFileInstances_Extended.Any(i => i.Template_Indicator);

            var txtInstanceName = new ValidatingTextBox { Required = true, MaxLength = 100 };
            var ctlError = new InfoBox(InfoBoxType.Error) { Visible = false };

            var ddlEnvironment = new SelectList();
            // The empty-valued first item stands for no environment restriction.
            ddlEnvironment.Items.Add(new SelectListItem("(no environment)", string.Empty));
            // Only environments where the user may manage configuration files for this file's
            // application are offered.
            ddlEnvironment.Items.AddRange(
                from e in DB.Environments_GetEnvironments()
                where WebUserContext.CanPerformTask(BuildMasterSecuredTask.ManageConfigurationFiles, null, configFile.Application_Id, e.Environment_Id, null)
                select new SelectListItem(e.Environment_Name, e.Environment_Id.ToString())
            );

            var ddlTransformType = new SelectList();
            ddlTransformType.Items.AddRange(
                from t in ConfigurationFileTransformTypeCodes.GetValues()
                select new SelectListItem(ConfigurationFileTransformTypeCodes.GetName(t), t)
            );

            // The empty-valued first item means the instance uses no template; only instances
            // flagged as templates follow it.
            var ddlTemplateInstance = new SelectList
            {
                Items = { new SelectListItem("(no template)", string.Empty) }
            };
            ddlTemplateInstance.Items.AddRange(
                from i in configInfo.ConfigurationFileInstances_Extended
                where i.Template_Indicator
                select new SelectListItem(i.Instance_Name, i.Instance_Name)
            );

            var ddlEditorType = new SelectList(
                from t in ConfigurationFileInstanceEditorTypes.GetValues()
                select new SelectListItem(ConfigurationFileInstanceEditorTypes.GetName(t), t)
            );

            if (!string.IsNullOrEmpty(this.InstanceName))
            {
                // see what we can find
                txtInstanceName.Text = this.InstanceName;
                // The name is the key passed to the update call, so it cannot change during an
                // edit.
                txtInstanceName.Enabled = false;

                // First() throws if no instance has the requested name, for example after it was
                // deleted.
                var instance = configInfo.ConfigurationFileInstances_Extended.First(i => string.Equals(i.Instance_Name, this.InstanceName, StringComparison.OrdinalIgnoreCase));

                // The id is turned into a string so it matches the item values built from
                // Environment_Id.ToString().
                ddlEnvironment.SelectedValue = instance.Environment_Id.ToString();
                isTemplate = instance.Template_Indicator == true;
                // A template carries a transform type, while an ordinary instance carries the name
                // of the template it uses; only the matching dropdown is filled.
                if (isTemplate)
                {
                    ddlTransformType.SelectedValue = instance.TransformType_Code;
                }
                else
                {
                    ddlTemplateInstance.SelectedValue = instance.Template_Instance_Name;
                }
                // Instances stored with no editor type open as plain text.
                ddlEditorType.SelectedValue = instance.EditorType_Code ?? ConfigurationFileInstanceEditorTypes.PlainText;

                this.Title = $"Edit {configFile.FilePath_Text} {this.InstanceName} {(isTemplate ? "Template" : "Instance")}";
            }
            else
            {
                this.Title = $"Create {configFile.FilePath_Text} {(isTemplate ? "Template" : "Instance")}";
            }

            var btnSaveButton = new PostBackButtonLink
            {
                InnerText = "Save",
                ClickAsync = async () =>
                {
                    // Create mode is chosen by the absence of InstanceName in the query, not by
                    // anything posted with the form.
                    if (string.IsNullOrEmpty(this.InstanceName))
                    {
                        // check for existing instance w/ same name
                        if (configInfo.ConfigurationFileInstances_Extended.Any(i => string.Equals(i.Instance_Name, txtInstanceName.Text, StringComparison.OrdinalIgnoreCase) && i.Active_Indicator))
                        {
                            // The message is added before the box is shown, and the handler
                            // returns so nothing is saved.
                            ctlError.Controls.Add(new LiteralHtml("The specified instance name already exists. Please choose a unique name."));
                            ctlError.Visible = true;
                            return;
                        }

                        // A template name is sent only for a non-template instance when templates
                        // exist, and a transform type only for a template. This keeps the two
                        // kinds from carrying each other's fields.
                        await DB.ConfigurationFiles_CreateConfigurationFileInstanceAsync(
                            ConfigurationFile_Id: this.ConfigurationFileId,
                            Instance_Name: txtInstanceName.Text,
                            Environment_Id: AH.ParseInt(ddlEnvironment.SelectedValue),
                            Template_Indicator: isTemplate,
                            Template_Instance_Name: isTemplate || !hasTemplates ? null : AH.NullIf(ddlTemplateInstance.SelectedValue, string.Empty),
                            TransformType_Code: !isTemplate ? null : AH.NullIf(ddlTransformType.SelectedValue, string.Empty),
                            EditorType_Code: ddlEditorType.SelectedValue
                        );

                        // The caller gets the new instance's details plus edit and delete URLs
                        // built from the entered name, so it can list the instance without
                        // reloading.
                        this.CloseModalWindowWithArgs(
                            new
                            {
                                Name = txtInstanceName.Text,
                                IsTemplate = isTemplate,
                                TemplateName = isTemplate || !hasTemplates ? null : AH.NullIf(ddlTemplateInstance.SelectedValue, string.Empty),
                                EnvironmentId = AH.ParseInt(ddlEnvironment.SelectedValue),
                                EnvironmentName = ddlEnvironment.SelectedValue,
                                ModalUrl = BuildUrl(this.ConfigurationFileId, txtInstanceName.Text),
                                DeleteModalUrl = DeleteConfigurationFileInstancePage.BuildUrl(this.ConfigurationFileId, txtInstanceName.Text),
                                EditorTypeCode = ddlEditorType.SelectedValue
                            }
                        );
                    }
                    else
                    {
                        // An update always marks the instance active. Unlike create, the transform
                        // type is passed without the empty-value step, and the name comes from the
                        // query, not the disabled text box.
                        await DB.ConfigurationFiles_UpdateConfigurationFileInstanceAsync(
                            ConfigurationFile_Id: this.ConfigurationFileId,
                            Instance_Name: this.InstanceName,
                            Environment_Id: AH.ParseInt(ddlEnvironment.SelectedValue),
                            Active_Indicator: true,
                            Template_Instance_Name: isTemplate || !hasTemplates ? null : AH.NullIf(ddlTemplateInstance.SelectedValue, string.Empty),
                            TransformType_Code: isTemplate ? ddlTransformType.SelectedValue : null,
                            EditorType_Code: ddlEditorType.SelectedValue
                        );

                        // Name and template flag cannot change in an edit, so only the fields that
                        // can are returned.
                        this.CloseModalWindowWithArgs(new
                        {
                            EnvironmentId = AH.ParseInt(ddlEnvironment.SelectedValue),
                            EnvironmentName = ddlEnvironment.SelectedValue,
                            EditorTypeCode = ddlEditorType.SelectedValue,
                            TemplateName = isTemplate || !hasTemplates ? null : AH.NullIf(ddlTemplateInstance.SelectedValue, string.Empty)
                        });
                    }
                }
            };

            // add controls to panel collection
            this.MainContent.Add(
                ctlError,
                new SlimFormField("Use template:", ddlTemplateInstance)
                {
                    Visible = !isTemplate && hasTemplates
                },
                new SlimFormField($"{(isTemplate ? "Template" : "Instance")} name:", txtInstanceName),
                new SlimFormField("Restrict to environment:", ddlEnvironment)
                {
                    HelpText = "This is used to provide environment-level permissions for this instance.",
                    Visible = !isTemplate || !string.IsNullOrEmpty(ddlEnvironment.SelectedValue)
                },
                new SlimFormField("Editor type:", ddlEditorType)
                {
                    Visible = !isTemplate
                },
                new SlimFormField("Template type:", ddlTransformType)
                {
                    Visible = isTemplate,
                    HelpText = CreateOrEditConfigurationFilePage.GetTemplateHelpText()
                },
                new ActionButtonContainer(
                    btnSaveButton,
                    new CloseModalButtonLink()
                )
            );
        }
    }
}
