/*
 * Hosts the editor for a named, optionally default configuration profile of an extension
 * configurer type. Initialize must run first: it validates the type and looks up the profile by
 * id. A found profile has its stored XML deserialized, and every persistent property not reported
 * as overridden is reset to null before the editor receives the instance. With no profile, the
 * editor starts from a new instance of the type. CreateChildControls lays out the name and default
 * fields around the editor, and SaveExtension writes the name, serialized extension and default
 * flag back, keyed by the type's qualified name.
 */
using System;
using System.Linq;
using System.Reflection;
using System.Web.UI.WebControls;
using Privobex.BuildMaster.Data;
using Privobex.BuildMaster.Data.Tables;
using Privobex.BuildMaster.Extensibility.Configurers.Extension;
using Privobex.BuildMaster.Web.Controls.Extensions.Internal;
using Privobex.Serialization;
using Privobex.Web.Controls;
using Privobex.Web.Controls.ButtonLinks;
using Privobex.Web.Controls.Layout;

#pragma warning disable 0169, 0414, 0649

namespace Privobex.BuildMaster.Web.Controls.Extensions
{
    internal sealed class ExtensionConfigurerEditorHost : ExtensionEditorHostBase<ExtensionConfigurerBase>
    {
        private CheckBox chkSetAsDefault;
        private SlimFormField ctlSetAsDefault;
        private SlimFormField ctlConfigurationProfile;
        
        private ValidatingTextBox txtProfileName;

        public string ProfileName { get; private set; }
        public int? ConfigurationId { get; private set; }
        /// <summary>
        /// Stays null until Initialize finds a profile, so CreateChildControls can tell a new
        /// profile from a loaded one.
        /// </summary>
        public bool? IsDefaultProfile { get; private set; }
        public Type ConfigurerType { get; private set; }

        /// <summary>
        /// Builds the key under which profiles of this type are listed and saved, for example
        /// "Ns.MyConfigurer,MyAssembly"; it is null before Initialize sets the type.
        /// </summary>
        public string ConfigurerTypeQualifiedName => this.ConfigurerType == null ? null : this.ConfigurerType.FullName + "," + this.ConfigurerType.Assembly.GetName().Name;

        protected override string FriendlyExtensionComponentName => "Extension Configurer";

        public void Initialize(Type configurerType, int? profileId)
        {
            if (configurerType == null)
                throw new ArgumentNullException("configurerType");
            // Only concrete subclasses of ExtensionConfigurerBase pass, because the editor must be
            // able to create or hold an instance of the type.
            if (!typeof(ExtensionConfigurerBase).IsAssignableFrom(configurerType) || configurerType.IsAbstract)
                throw new ArgumentException("Invalid configurer type.");

            this.ConfigurerType = configurerType;
            
            var profile = DB.ExtensionConfiguration_GetConfigurationById(profileId);

            this.ConfigurationId = profileId;
            if (profile != null)
            {
                this.ProfileName = profile.Profile_Name;
                this.IsDefaultProfile = profile.Default_Indicator;
            }

            if (profile != null)
            {
                var config = (ExtensionConfigurerBase)Serialization.Persistence.DeserializeFromPersistedObjectXml(profile.Extension_Configuration);

                // Only overridden properties keep their persisted values; every other persistent
                // property is set to null, so the editor shows just the values this profile sets.
                var overriddenProperties = config.GetOverriddenProperties().ToHashSet();
                foreach (var p in Serialization.Persistence.GetPersistentProperties(config.GetType(), false).Where(p => !overriddenProperties.Contains(p.Name)))
                    p.SetValue(config, null, null);

                this.InitializeExistingInstance(config);
            }
            else
            {
                this.InitializeNew(configurerType);
            }
        }

        protected override void CreateChildControls()
        {
            this.txtProfileName = new ValidatingTextBox
            {
                Required = true,
                Width = 300,
                Text = this.ProfileName
            };

            // True when any stored profile of this configurer type is already marked as default.
            bool setDefaultParam = DB.ExtensionConfiguration_GetConfigurations(this.ConfigurerTypeQualifiedName).Any(c => c.Default_Indicator);

            this.chkSetAsDefault = new CheckBox
            {
                Text = "Set this profile as default",
                Checked = this.IsDefaultProfile ?? !setDefaultParam
            };

            this.ctlSetAsDefault = new SlimFormField("Default:", this.chkSetAsDefault)
            {
                HelpText = "Setting this configuration as the default profile will force any action execution that doesn't select a profile to use these values. Having no default configuration profiles will cause an action to use its own default configuration."
            };

            this.ctlConfigurationProfile = new SlimFormField("Profile name:", this.txtProfileName);

            // Order here is the on-screen order: name, default flag, extension editor, then the
            // save and close buttons.
            this.Controls.Add(
                this.ctlConfigurationProfile,
                this.ctlSetAsDefault,
                this.ExtensionEditor,
                new ActionButtonContainer(this.SaveButton, new CloseModalButtonLink())
            );
        }
        protected override void SaveExtension()
        {
            // The id returned by the save call replaces ConfigurationId, which is null when the
            // profile was new.
            this.ConfigurationId = DB.ExtensionConfiguration_SaveConfiguration(
                this.ConfigurationId,
                this.ConfigurerTypeQualifiedName,
                this.txtProfileName.Text,
                Serialization.Persistence.SerializeToPersistedObjectXml(base.Extension),
                this.chkSetAsDefault.Checked
            );
        }

        protected override ExtensionEditorContext CreateEditorContext() => ExtensionEditorContext.Empty;
    }
}
