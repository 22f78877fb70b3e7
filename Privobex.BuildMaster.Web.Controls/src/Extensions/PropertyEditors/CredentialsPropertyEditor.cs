/*
 * Edits a credential-name property through a drop-down of stored credentials whose type matches
 * the credential type that the declaring class names through IHasCredentials<>. The picker
 * resolves that type name when it is constructed, then in Initialize fills its items from the
 * database after a blank "Select..." entry. The editor copies the selected name to and from the
 * property and treats the blank choice as no value.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using Privobex.BuildMaster.Data;
using Privobex.Extensibility.Credentials;
using Privobex.Serialization;
using Privobex.Web;
using Privobex.Web.Controls;
using Privobex.Web.Controls.SimpleHtml;

namespace Privobex.BuildMaster.Web.Controls.Extensions.PropertyEditors
{
    /// <summary>
    /// Property editor for credentials.
    /// </summary>
    internal sealed class CredentialsPropertyEditor : PropertyEditor
    {
        public CredentialsPropertyEditor(PropertyInfo property)
            : base(property, new CredentialsPicker(property))
        {
        }
        private CredentialsPicker EditorControl => (CredentialsPicker)base.EditorControl;
        protected internal override void BindToControl(object instance)
        {
            // A null property value gives a null selection.
            this.EditorControl.SelectedValue = this.Property.GetValue(instance)?.ToString();
        }

        protected internal override void WriteToInstance(object instance)
        {
            // Choosing "Select..." posts an empty value, so the property keeps its previous name
            // instead of being cleared.
            if (!string.IsNullOrEmpty(this.EditorControl.SelectedValue))
                this.Property.SetValue(instance, this.EditorControl.SelectedValue);
        }

        protected internal override string GetRawValue()
        {
            // Returns null for the blank entry, so EnsureProcessAllValues leaves this property out
            // of the raw values.
            return !string.IsNullOrEmpty(this.EditorControl.SelectedValue) ? this.EditorControl.SelectedValue : null;
        }

        private sealed class CredentialsPicker : SelectList
        {
            private string credentialTypeName;

            public CredentialsPicker(PropertyInfo property)
            {
                if (property == null)
                    throw new  ArgumentNullException(nameof(property));

                // Takes the first generic argument found for IHasCredentials<> on the declaring
                // type or its ancestors.
                var credentialType = property.DeclaringType.GetGenericArgumentsFromAncestor(typeof(IHasCredentials<>)).FirstOrDefault();
                // A ScriptAliasAttribute alias takes precedence over the type name; the result is
                // compared with each stored CredentialType_Name, ignoring case.
                this.credentialTypeName = credentialType.GetCustomAttribute<Privobex.Extensibility.ScriptAliasAttribute>()?.Alias ?? credentialType.Name;

                // Auto postback is on only when the property carries
                // TriggerPostBackOnChangeAttribute.
                this.AutoPostBack = property.GetCustomAttribute<TriggerPostBackOnChangeAttribute>() != null;
            }

            protected override void Initialize()
            {
                base.Initialize();
                // The blank placeholder comes first, ahead of the matching credentials.
                this.Items.Add(new SelectListItem("Select...", "", true));
                // Each credential's name serves as both label and value, and that value is what
                // WriteToInstance stores.
                this.Items.AddRange(
                    DB.Credentials_GetCredentials()
                    .Where(c => string.Equals(c.CredentialType_Name, this.credentialTypeName, StringComparison.OrdinalIgnoreCase))
                    .Select(c => new SelectListItem(
                        c.Credential_Name,
                        c.Credential_Name,
                        false
                    ))
                );
            }
        }
    }
}
