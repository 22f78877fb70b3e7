/*
 * Hosts the editor form for one notifier or trigger, either loaded from the database by id or
 * started fresh from an extension type. One of the two Initialize overloads must run before the
 * child controls are built, because CreateChildControls reads the loaded record and ExtensionType
 * to fill the name and active fields. On save, the extension built from the form is written back
 * through a single create-or-update call, with a null id when no record was loaded.
 */
using System;
using System.Linq;
using System.Web;
using System.Web.UI;
using System.Web.UI.WebControls;
using Privobex.BuildMaster;
using Privobex.BuildMaster.Data;
using Privobex.BuildMaster.Extensibility.Notifiers;
using Privobex.BuildMaster.Web.Controls;
using Privobex.BuildMaster.Web.Controls.Extensions.Internal;
using Privobex.BuildMaster.Web.Security;
using Privobex.Web.Controls;
using Privobex.Web.Controls.ButtonLinks;
using Privobex.BuildMaster.Extensibility.FilePermissions;
using Privobex.BuildMaster.Extensibility.RepositoryMappings;
using Privobex.BuildMaster.Extensibility.IssueSources;
using Privobex.BuildMaster.Extensibility.ReleaseSources;
using Privobex.BuildMaster.Extensibility.BuildProcessStartConditions;
using Privobex.BuildMaster.Extensibility.Tokens;
using Privobex.BuildMaster.Extensibility.Notifiers.Triggers;
using Privobex.BuildMaster.Extensibility.DatabaseProviders;
using Privobex.BuildMaster.Web;
using Privobex.BuildMaster.Extensibility.Analytics;
using static Privobex.BuildMaster.Util;
using Privobex.Data;
#pragma warning disable 1591

namespace Privobex.BuildMaster.Web.Controls.Extensions
{
    /// <summary>
    /// Edits a notifier or a trigger; which one is decided by whether the extension type implements
    /// ITrigger.
    /// </summary>
    public sealed class NotifierEditorHost : ExtensionEditorHostBase<NotifierBase>
    {
        private ValidatingTextBox txtName;
        private CheckBox chkActive;
        /// <summary>
        /// Set only by Initialize(int). While it stays null the editor treats the entry as new: the
        /// name comes from the type's attribute, the active box starts checked, and the save passes
        /// a null id.
        /// </summary>
        private Data.Tables.Notifiers notifier = null;

        public string NotifierName
        {
            get
            {
                // Child controls are built on demand so the name can be read before the control
                // tree exists.
                this.EnsureChildControls();
                return this.txtName.Text;
            }
        }

        protected override string FriendlyExtensionComponentName
        {
            get
            {
                // This uses the same test as the checkbox label in CreateChildControls, so the
                // title and the label always name the same kind of extension.
                return typeof(ITrigger).IsAssignableFrom(this.ExtensionType) ? "Trigger" : "Notifier";
            }
        }

        public void Initialize(int notifierId)
        {
            // First() throws if no notifier has this id.
            this.notifier = StoredProcs.Notifiers_GetNotifier(notifierId).Execute().Notifiers.First();
            this.InitializeExisting(this.notifier.Notifier_Configuration);
        }
        /// <summary>
        /// The record field stays null here, so the form shows the defaults for a new entry of this
        /// type.
        /// </summary>
        public void Initialize(Type notifierType)
        {
            this.InitializeNew(notifierType);
        }

        protected override void CreateChildControls()
        {
            // A new notifier defaults its name to the one in the type's
            // NotifierPropertiesAttribute.
            this.txtName = new ValidatingTextBox
            {
                MaxLength = 50,
                Width = 300,
                Required = true,
                Text = this.notifier != null ? this.notifier.Notifier_Name : Util.Reflection.GetCustomAttribute<NotifierPropertiesAttribute>(this.ExtensionType).Name
            };

            this.chkActive = new CheckBox
            {
                Text = (typeof(ITrigger).IsAssignableFrom(this.ExtensionType) ? "Trigger" : "Notifier") + " is active",
                Checked = this.notifier == null || (bool)(YNIndicator)notifier.Active_Indicator
            };

            // This order sets the form layout: name, active flag, extension settings, then the
            // save and close buttons.
            this.Controls.Add(
                new SlimFormField("Name:", this.txtName),
                new SlimFormField("Active:", this.chkActive),
                this.ExtensionEditor,
                new ActionButtonContainer(this.SaveButton, new CloseModalButtonLink())
            );
        }

        protected override void SaveExtension()
        {
            // The form values produce the extension object. Its ToString text, its serialized XML
            // and its event codes are each stored separately by the call below.
            var extension = this.ExtensionEditor.CreateFromForm();

            // The user name is passed only for plain notifiers, and triggers get null. The event
            // codes are joined with commas, so codes X and Y become "X,Y", and no events give an
            // empty string.
            StoredProcs.Notifiers_CreateOrUpdateNotifier(
                this.notifier?.Notifier_Id,
                this.txtName.Text,
                extension.ToString(),
                Persistence.SerializeToPersistedObjectXml(extension),
                !(extension is ITrigger) ? WebUserContext.UserInfo.Name : null,
                (string)(YNIndicator)this.chkActive.Checked,
                string.Join(",", extension.Events.Select(e => e.EventCode))
            ).Execute();
        }

        protected override ExtensionEditorContext CreateEditorContext()
        {
			// The extension editor gets no extra context from this host.
			return ExtensionEditorContext.Empty;
        }
    }
}
