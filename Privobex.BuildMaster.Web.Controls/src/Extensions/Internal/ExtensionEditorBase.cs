namespace Privobex.BuildMaster.Web.Controls.Extensions.Internal
{
    using System;
    using System.Data;
    using System.Web.UI;
    using System.Web.UI.WebControls;
    using System.Reflection;
    using Privobex.BuildMaster.Extensibility;
    using Privobex.BuildMaster.Web.Controls.Extensions;
    using Privobex.BuildMaster.Data;

    /// <summary>
    /// Base for plug-in editor controls; the internal constructor means only this assembly can
    /// derive from it directly, and T ties the editor to one extensible type.
    /// </summary>
    public abstract class ExtensionEditorBase<T> : UserControl where T : IExtensible
    {
        /// <summary>
        /// Keys into the control's Events list, so handlers cost no field per instance until one is
        /// attached.
        /// </summary>
        private static readonly object EventValidateBeforeCreate = new object();
        private static readonly object EventValidateBeforeSave = new object();

        /// <summary>
        /// Binds the controls in the editor to the specified extension instance.
        /// </summary>
        /// <param name="extension">The extension instance to which the editor will be bound.</param>
        public abstract void BindToForm(T extension);

        /// <summary>
        /// Creates an instance of the extension from the configuration in the browser.
        /// </summary>
        public abstract T CreateFromForm();

        internal abstract void SetEditContext(ExtensionEditorContext context);

        internal ExtensionEditorBase()
        {
        }

        /// <summary>
        /// Raises the ValidateBeforeCreate event and returns the results.
        /// </summary>
        /// <param name="extensionType">The specific extension type being created.</param>
        internal ValidationEventArgs<T> DoValidateBeforeCreate(Type extensionType)
        {
            // Handlers fill in the returned args, so callers read the validation result from it
            // after all handlers run.
            var e = new ValidationEventArgs<T>(extensionType);
            this.OnValidateBeforeCreate(e);
            return e;
        }
        /// <summary>
        /// Raises the ValidateBeforeSave event and returns the results.
        /// </summary>
        /// <param name="extension">The extension being saved.</param>
        internal ValidationEventArgs<T> DoValidateBeforeSave(T extension)
        {
            var e = new ValidationEventArgs<T>(extension);
            this.OnValidateBeforeSave(e);
            return e;
        }

        public event EventHandler<ValidationEventArgs<T>> ValidateBeforeCreate
        {
            add { this.Events.AddHandler(EventValidateBeforeCreate, value); }
            remove { this.Events.RemoveHandler(EventValidateBeforeCreate, value); }
        }
        public event EventHandler<ValidationEventArgs<T>> ValidateBeforeSave
        {
            add { this.Events.AddHandler(EventValidateBeforeSave, value); }
            remove { this.Events.RemoveHandler(EventValidateBeforeSave, value); }
        }

        protected virtual void OnValidateBeforeCreate(ValidationEventArgs<T> e)
        {
            // With no handler attached the args come back unchanged, so validation is left as the
            // args' own default.
            var handler = this.Events[EventValidateBeforeCreate] as EventHandler<ValidationEventArgs<T>>;
            if (handler != null)
                handler(this, e);
        }
        protected virtual void OnValidateBeforeSave(ValidationEventArgs<T> e)
        {
            var handler = this.Events[EventValidateBeforeSave] as EventHandler<ValidationEventArgs<T>>;
            if (handler != null)
                handler(this, e);
        }

        /// <summary>
        /// Override this to set default values for controls with meaningful defaults before they are bound to the form.
        /// </summary>
        public virtual void InitializeDefaultValues()
        {
        }

        protected Privobex.BuildMaster.Extensibility.Configurers.Extension.ExtensionConfigurerBase GetExtensionConfigurer()
        {
            Privobex.BuildMaster.Extensibility.Configurers.Extension.ExtensionConfigurerAttribute attr =
                Util.Reflection.GetCustomAttribute<Privobex.BuildMaster.Extensibility.Configurers.Extension.ExtensionConfigurerAttribute>(this.GetType().Assembly);
            if (attr == null)
                return null;

            // The configurer is looked up by "FullName,AssemblyName", so a renamed type or
            // assembly no longer finds its stored row and falls back to a fresh instance.
            DataRow row = StoredProcs.ExtensionConfiguration_GetConfiguration(attr.ExtensionConfigurerType.FullName + "," + attr.ExtensionConfigurerType.Assembly.GetName().Name, null).ExecuteDataRow();
            // No stored row yields a new default configurer; a null attribute above yields null,
            // which callers must handle.
            if (row == null)
                return (Privobex.BuildMaster.Extensibility.Configurers.Extension.ExtensionConfigurerBase)Activator.CreateInstance(attr.ExtensionConfigurerType);
            else
                return (Privobex.BuildMaster.Extensibility.Configurers.Extension.ExtensionConfigurerBase)Util.Persistence.DeserializeFromPersistedObjectXml(row["Extension_Configuration"].ToString());
        }

        internal void CallEnsureChildControls()
        {
            this.EnsureChildControls();
        }

        protected override void Render(HtmlTextWriter writer)
        {
            // Wraps the editor in a div carrying the ClientID, giving client script one element to
            // find it by.
            writer.AddAttribute(HtmlTextWriterAttribute.Id, this.ClientID);
            writer.RenderBeginTag(HtmlTextWriterTag.Div);
            writer.Indent += 1;
            base.Render(writer);
            writer.Indent -= 1;
            writer.RenderEndTag();
        }
    }
}
