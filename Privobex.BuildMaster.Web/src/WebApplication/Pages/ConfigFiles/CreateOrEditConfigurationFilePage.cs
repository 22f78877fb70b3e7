/*
 * Shows a modal form that either creates a configuration file with its instances or edits an
 * existing file's alias, path and description, chosen by whether ConfigurationFileId is in the
 * query string. The lazy getConfigFile loads the stored record once and is shared by the
 * application security check and the form prefill. In create mode, Save creates the file, adds a
 * "Template" instance when a transform type is picked, then adds one instance per selected tag,
 * and closes with the edit page's URL. In edit mode, Save updates the file and closes with a tuple
 * of the saved alias, path and description.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using System.Web.UI;
using System.Web.UI.WebControls;
using Privobex.BuildMaster.Data;
using static Privobex.BuildMaster.Data.DB;
using static Privobex.BuildMaster.Data.Domains;
using Privobex.BuildMaster.Data.Tables;
using Privobex.BuildMaster.Web.Security;
using Privobex.Data;
using Privobex.Web;
using Privobex.Web.Controls;
using Privobex.Web.Controls.ButtonLinks;
using Privobex.Web.Controls.Layout;
using Privobex.Web.Controls.SimpleHtml;
using Privobex.Web.HttpArgs;
using Privobex.Web.PageFree;

namespace Privobex.BuildMaster.Web.WebApplication.Pages.ConfigFiles
{
    [ModalPage(Width = 640, MinimumHeight = 300)]
    [CanonicalUrl("/applications/configuration-files/create")]
    [Privobex.Security.SecuredTaskRequired(Privobex.Security.BuildMasterSecuredTask.ConfigurationFiles_Execute)]
    internal sealed class CreateOrEditConfigurationFilePage : BuildMasterSimplePage, ISecuredByApplication
    {
        /// <summary>
        /// Only read in edit mode: by the security property and the form prefill, so both share one
        /// database lookup.
        /// </summary>
        private Lazy<ConfigurationFiles_Extended> getConfigFile;

        [QueryStringArgument(IsOptional = true)]
        public int? ApplicationId { get; set; }
        [QueryStringArgument(IsOptional = true)]
        public int? ConfigurationFileId { get; set; }

        /// <summary>
        /// In edit mode the application comes from the stored file rather than from the query
        /// string; in create mode the ApplicationId argument is used as given.
        /// </summary>
        int? ISecuredByApplication.ApplicationId => (this.ConfigurationFileId == null) ? this.ApplicationId : getConfigFile.Value.Application_Id;

        public CreateOrEditConfigurationFilePage()
        {
            // Deferred so that nothing is queried until it is first read. In create mode the shown
            // code never reads it, because both readers check ConfigurationFileId first.
            this.getConfigFile = new Lazy<ConfigurationFiles_Extended>(() => DB.ConfigurationFiles_GetConfigurationFile(this.ConfigurationFileId).ConfigurationFiles_Extended.FirstOrDefault());
        }

        /// <summary>
        /// Callers pass applicationId to open the page in create mode and configurationFileId to
        /// open it in edit mode; whichever is left null is passed as a null argument.
        /// </summary>
        public static string BuildUrl(int? applicationId = null, int? configurationFileId = null)
        {
            return HttpArgumentProvider.BuildUrl<CreateOrEditConfigurationFilePage>(
                Arg("ApplicationId", applicationId),
                Arg("ConfigurationFileId", configurationFileId)
            );
        }
        protected override async Task CreateChildControlsAsync()
        {
            var txtFilePath = new SimpleInput
            {
                Required = true,
                MaxLength = 500
            };
            var txtName = new SimpleInput
            {
                MaxLength = 100,
                DefaultText = "use file name"
            };
            var txtDescription = new ValidatingTextBox()
            {
                DefaultText = "none",
                TextMode = TextBoxMode.MultiLine,
                Rows = 5
            };
            var ddlDeployable = new SelectList( new SelectListItem("(none)", string.Empty) );
            var ctlInstances = new TagTextBox()
            {
                AllowTagCreation = true,
            };
            // The first item has an empty value, which the save handler reads as "no templating"
            // through its IsNullOrEmpty checks.
            var ddlTemplateType = new SelectList()
            {
                Items ={ new SelectListItem("No templating", string.Empty) }
            };
            ddlTemplateType.Items.AddRange(ConfigurationFileTransformTypeCodes.GetValues().Select(t => new SelectListItem(ConfigurationFileTransformTypeCodes.GetName(t), t)));

            // Read through the interface so that edit mode uses the stored file's application for
            // the header lookup and the deployable list.
            int? compatAppId = ((ISecuredByApplication)this).ApplicationId;
            var application = await new Context(false).Applications_GetApplicationAsync(compatAppId, null);
            var deployables = DB.Applications_GetDeployables(compatAppId);
            if (this.ConfigurationFileId != null)
            {
                var configFile = this.getConfigFile.Value;
                txtFilePath.Value = configFile.FilePath_Text;
                txtName.Value = configFile.ConfigurationFile_Name;
                txtDescription.Text = configFile.Description_Text;
                ddlDeployable.Items.AddRange(deployables.Select(d => new SelectListItem(d.Deployable_Name, d.Deployable_Id.ToString())));
                ddlDeployable.SelectedValue = configFile.Deployable_Id.ToString();

                // The alias wins over the file path when it is set, matching how the other pages
                // title a file.
                this.Title = "Edit " + (configFile.ConfigurationFile_Name ?? configFile.FilePath_Text);
            }
            else
            {
                ddlDeployable.Items.AddRange(deployables.Select(d => new SelectListItem(d.Deployable_Name, d.Deployable_Id.ToString())));

                // Only active environments become tags, and all of them are preselected, so by
                // default a new file gets one instance per active environment.
                var environments = (await new Context(false).Environments_GetEnvironmentsAsync()).Where(e => (bool)e.Active_Indicator).Select(e => e.Environment_Name).ToList();
                ctlInstances.Tags = environments;
                ctlInstances.SelectedTags.AddRange(environments);

                this.Title = "Create " + application.Application_Name + " Configuration File";
            }

            var btnSave = new PostBackButtonLink
            {
                InnerText = "Save"
            };
            // The Save handler reads control values at postback time, so it uses what the user
            // entered, not the prefilled values.
            btnSave.ClickAsync = async () =>
            {
                using (var db = new Context())
                {
                    db.BeginTransaction();

                    if (this.ConfigurationFileId != null)
                    {
                        // Empty alias and description are stored as null, so an alias cleared by
                        // the user falls back to the file path in titles.
                        await db.ConfigurationFiles_UpdateConfigurationFileAsync(this.ConfigurationFileId, YNIndicator.Yes, txtName.Value.NullIf(string.Empty), txtFilePath.Value, txtDescription.Text.NullIf(string.Empty));

                        this.CloseModalWindowWithArgs((txtName.Value.NullIf(string.Empty), txtFilePath.Value, txtDescription.Text.NullIf(string.Empty)));
                    }
                    else
                    {
                        var envData = await db.Environments_GetEnvironmentsAsync();
                        // Keyed by name ignoring case, so a tag typed as "integration" still finds
                        // an environment named "Integration".
                        var environments = envData.ToDictionary(n => n.Environment_Name, n => (int?)n.Environment_Id, StringComparer.OrdinalIgnoreCase);

                        // The returned id links every instance created below to this new file.
                        int configurationFileId = DB.ConfigurationFiles_CreateConfigurationFile(this.ApplicationId, txtFilePath.Value, txtName.Value.NullIf(string.Empty), txtDescription.Text.NullIf(string.Empty)).Value;
                        if (!string.IsNullOrEmpty(ddlTemplateType.SelectedValue))
                        {
                            // The shared template instance is named "Template" and has no
                            // environment. It carries the chosen transform type code and uses the
                            // plain-text editor.
                            await db.ConfigurationFiles_CreateConfigurationFileInstanceAsync(
                                configurationFileId,
                                "Template",
                                null,
                                YNIndicator.Yes,
                                null,
                                ddlTemplateType.SelectedValue,
                                ConfigurationFileInstanceEditorTypes.PlainText
                            );
                        }

                        // Tags may be new names the user typed, since tag creation is allowed.
                        // These get an instance too.
                        foreach (var instance in ctlInstances.SelectedTags)
                        {
                            // The environment id comes from the name lookup and is null when no
                            // environment has that name; for example, with "Integration" at id 3,
                            // tag "Integration" maps to 3 and "Scratch" maps to null. Instances
                            // point at "Template" only when templating was chosen, and use the
                            // key-value editor only for the KeyValuePair transform type.
                            await db.ConfigurationFiles_CreateConfigurationFileInstanceAsync(
                                configurationFileId,
                                instance,
                                environments.GetValueOrDefault(instance),
                                YNIndicator.No,
                                !string.IsNullOrEmpty(ddlTemplateType.SelectedValue) ? "Template" : null,
                                null,
                                (ddlTemplateType.SelectedValue == ConfigurationFileTransformTypeCodes.KeyValuePair) ? ConfigurationFileInstanceEditorTypes.KeyValuePair : ConfigurationFileInstanceEditorTypes.PlainText
                            );
                        }

                        this.CloseModalWindowWithArgs(EditConfigurationFilePage.BuildUrl(configurationFileId));
                    }

                    // Reached only when every awaited call before it finished without throwing.
                    db.CommitTransaction();
                }
            };

            // Instances and Templating are shown only in create mode, because edit mode never
            // reads them. Deployable follows the legacy deployables setting.
            this.MainContent.Add(
                new SlimFormField("File name:", txtFilePath),
                new SlimFormField("Alias:", txtName) { HelpText = "An alias is optional, and if entered, it will replace all instances of the file name in the UI." },
                new SlimFormField("Description:", txtDescription),
                new SlimFormField("Deployable:", ddlDeployable) { Visible = BuildMasterConfig.Legacy.Deployables },
                new SlimFormField("Instances:", ctlInstances) { Visible = this.ConfigurationFileId == null },
                new SlimFormField("Templating:", ddlTemplateType) { Visible = this.ConfigurationFileId == null, HelpText = GetTemplateHelpText() },

                new ActionButtonContainer(btnSave, new CloseModalButtonLink())
            );

        }
        /// <summary>
        /// Reads the HTML from an embedded resource named after this class's namespace plus
        /// ".TemplateHelpText.html" and wraps it unescaped as literal HTML.
        /// </summary>
        public static LiteralHtml GetTemplateHelpText()
        {
            using (var helpTextStream = typeof(CreateOrEditConfigurationFilePage).Assembly.GetManifestResourceStream(typeof(CreateOrEditConfigurationFilePage).Namespace + ".TemplateHelpText.html"))
            using (var readHelpText = new StreamReader(helpTextStream))
            {
                return new LiteralHtml(readHelpText.ReadToEnd());
            }
        }

    }
}
