using System;
using System.Linq;
using System.Reflection;
using System.Web.UI;
using Privobex.BuildMaster.Data;
using Privobex.BuildMaster.Extensibility.Configurers.Extension;
using Privobex.BuildMaster.Extensibility.Providers;
using Privobex.BuildMaster.Extensibility.Variables;
using Privobex.BuildMaster.Web.Controls.Extensions.Internal;
using Privobex.Serialization;

namespace Privobex.BuildMaster.Web.Controls.Extensions
{
    /// <summary>
    /// Provides a userface for editing extension components like <see cref="VariableBase"/> or <see cref="ProviderBase"/>
    /// instances. Classes that derive from this should be marked with the <see cref="CustomEditorAttribute"/> class,
    /// specifying TExtension as the Type parameter.
    /// </summary>
    /// <typeparam name="TExtension">Type representing the Type of extension that is being edited.</typeparam>
    public abstract class ExtensionEditorBase<TExtension> : UserControl
    {
        /// <summary>
        /// Keys for the control's shared Events list; each event is stored under its own key
        /// object, so the two handler chains never mix.
        /// </summary>
        private static readonly object EventValidateBeforeCreate = new object();
        private static readonly object EventValidateBeforeSave = new object();

        /// <summary>
        /// Internal constructor, so only the editor base classes in this assembly can derive
        /// directly.
        /// </summary>
        internal ExtensionEditorBase()
        {
        }

        /// <summary>
        /// Occurs when the Extension is being created, but before an instance of TExtension exists.
        /// </summary>
        public event EventHandler<ValidationEventArgs<TExtension>> ValidateBeforeCreate
        {
            add { this.Events.AddHandler(EventValidateBeforeCreate, value); }
            remove { this.Events.RemoveHandler(EventValidateBeforeCreate, value); }
        }
        /// <summary>
        /// Occurs when the Extension is saved.
        /// </summary>
        public event EventHandler<ValidationEventArgs<TExtension>> ValidateBeforeSave
        {
            add { this.Events.AddHandler(EventValidateBeforeSave, value); }
            remove { this.Events.RemoveHandler(EventValidateBeforeSave, value); }
        }

        /// <summary>
        /// When implemented in a derived class, binds the information contained in the specified instance of
        /// TExtension to the editor interface.
        /// </summary>
        /// <param name="extension">Instance of TExtension containing current values.</param>
        public abstract void BindToForm(TExtension extension);
        /// <summary>
        /// When implemented in a derived class, creates a new instance of TExtension and binds data from the
        /// editor fields into it.
        /// </summary>
        /// <returns>Instance of TExtension containing new values.</returns>
        public abstract TExtension CreateFromForm();

        /// <summary>
        /// Called by the host during initialization, after the editor is created and before child
        /// controls are built.
        /// </summary>
        internal abstract void SetEditContext(ExtensionEditorContext context);

        /// <summary>
        /// Runs the before-create handlers with an argument that carries only the type; Extension
        /// stays at its default value.
        /// </summary>
        internal ValidationEventArgs<TExtension> DoValidateBeforeCreate(Type extensionType)
        {
            var args = new ValidationEventArgs<TExtension>(extensionType);
            this.OnValidateBeforeCreate(args);
            return args;
        }
        /// <summary>
        /// The argument constructor throws ArgumentNullException when extension is null, so a form
        /// must always produce an instance.
        /// </summary>
        internal ValidationEventArgs<TExtension> DoValidateBeforeSave(TExtension extension)
        {
            var args = new ValidationEventArgs<TExtension>(extension);
            this.OnValidateBeforeSave(args);
            return args;
        }

        /// <summary>
        /// Runs before the Extension is saved, allowing any last-minute custom validation of form data.
        /// </summary>
        /// <param name="e">Event arguments.</param>
        protected virtual void OnValidateBeforeSave(ValidationEventArgs<TExtension> e)
        {
            // The handler is read out of the Events list at call time, so one added after
            // construction still runs.
            var handler = this.Events[EventValidateBeforeSave] as EventHandler<ValidationEventArgs<TExtension>>;
            if (handler != null) handler(this, e);
        }
        /// <summary>
        /// Runs before the Extension is created, allowing validation prior to the creation of Extension.
        /// </summary>
        /// <param name="e">Event arguments.</param>
        protected virtual void OnValidateBeforeCreate(ValidationEventArgs<TExtension> e)
        {
            var handler = this.Events[EventValidateBeforeCreate] as EventHandler<ValidationEventArgs<TExtension>>;
            if (handler != null) handler(this, e);
        }
        /// <summary>
        /// Returns the Extension Configurer instance for the extension being handled.
        /// </summary>
        protected virtual ExtensionConfigurerBase GetExtensionConfigurer()
        {
            // The configurer type comes from an attribute on the assembly of the concrete editor,
            // not of this base class; without that attribute this returns null.
            var extensConfigurerAtt = this.GetType().Assembly.GetCustomAttribute<ExtensionConfigurerAttribute>();
            if (extensConfigurerAtt == null)
                return null;
            
            // The lookup key is the type's full name, a comma, then the simple assembly name. For
            // example, type A.B in assembly C gives "A.B,C". Only the first stored configuration
            // is used.
            var repo = DB.ExtensionConfiguration_GetConfiguration(extensConfigurerAtt.ExtensionConfigurerType.FullName + "," + extensConfigurerAtt.ExtensionConfigurerType.Assembly.GetName().Name, null)
                .FirstOrDefault();
            // With nothing stored, a fresh configurer is built through its parameterless
            // constructor.
            if (repo == null)
                return (ExtensionConfigurerBase)Activator.CreateInstance(extensConfigurerAtt.ExtensionConfigurerType);

            return (ExtensionConfigurerBase)Persistence.DeserializeFromPersistedObjectXml(repo.Extension_Configuration);
        }
        /// <summary>
        /// Exposes the protected EnsureChildControls to the host, which must build the editor's
        /// fields before it validates or binds.
        /// </summary>
        internal void CallEnsureChildControls()
        {
            this.EnsureChildControls();
        }
        /// <summary>
        /// Enables the ability to initialize an instance of any type derived from ExtensionEditorBase with values contained
        /// in its base type, ProviderBase.
        /// </summary>
        public virtual void InitializeDefaultValues()
        {
        }

        protected override void Render(HtmlTextWriter writer)
        {
            // Editors that still use FormFieldGroup controls get an extra CSS class, a heading and
            // an inner div; other editors get only the outer div.
            bool containsLegacyControl = ContainsLegacyFormField(this);
            if (containsLegacyControl)
                writer.AddAttribute(HtmlTextWriterAttribute.Class, "legacy-editor-container");

            // The outer div carries ClientID so that client script can still find the editor by
            // id.
            writer.AddAttribute(HtmlTextWriterAttribute.Id, this.ClientID);
            writer.RenderBeginTag(HtmlTextWriterTag.Div);

            if (containsLegacyControl)
            {
                // The heading appears only when an ancestor is a host of the same TExtension;
                // otherwise the inner div is rendered without it.
                var host = FindEditorHost();
                if (host != null)
                {
                    writer.RenderBeginTag(HtmlTextWriterTag.P);
                    writer.WriteEncodedText(host.FriendlyExtensionComponentName + " Properties:");
                    writer.RenderEndTag();
                }

                writer.RenderBeginTag(HtmlTextWriterTag.Div);
            }

            base.Render(writer);

            if (containsLegacyControl)
                writer.RenderEndTag();

            writer.RenderEndTag();
        }

        /// <summary>
        /// Depth-first search of the whole control tree; it stops at the first FormFieldGroup it
        /// finds.
        /// </summary>
        private static bool ContainsLegacyFormField(Control rootControl)
        {
            foreach (Control child in rootControl.Controls)
            {
                if (child is FormFieldGroup)
                    return true;

                if (ContainsLegacyFormField(child))
                    return true;
            }

            return false;
        }

        private ExtensionEditorHostBase<TExtension> FindEditorHost()
        {
            // Walks up Parent links to the nearest matching host; returns null at the top of the
            // tree.
            for (var c = this.Parent; c != null; c = c.Parent)
            {
                var host = c as ExtensionEditorHostBase<TExtension>;
                if (host != null)
                    return host;
            }

            return null;
        }
    }
}
