/*
 * Builds an editing form for an extension type by reflecting over its persistent properties and
 * choosing a property editor for each one that can be read, written and browsed. GetEditorInternal
 * picks the editor class, either one named by a CustomEditorAttribute on the type or this base
 * class, and calls Initialize. Initialize creates an EditorControlContainer, whose constructor
 * calls CreateEditorControl to fill the shared propertyEditors list and build the form fields.
 * BindToInstance and WriteToInstance walk that same list to copy values into and out of the
 * controls. Before the first post or render, the container gathers each editor's raw value once
 * and hands them all to every editor.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Reflection;
using Privobex.Extensibility.Credentials;
using Privobex.BuildMaster.Web.Controls.Extensions.Internal;
using Privobex.BuildMaster.Web.Controls.Extensions.PropertyEditors;
using Privobex.Web.Controls;

namespace Privobex.BuildMaster.Web.Controls.Extensions
{
    /// <summary>
    /// base class for editors used by Configurer and Provider implementations
    /// </summary>
    [UndisclosedAttribute]
    [EditorBrowsable(EditorBrowsableState.Never)]
    public class ExtensionEditor
    {
        #region Private Fields

        /// <summary>
        /// Set by Initialize so that a second call throws; the editor control and the
        /// propertyEditors list are built only once per instance.
        /// </summary>
        private bool initialized;
        /// <summary>
        /// Filled only by CreateEditorControl; BindToInstance, WriteToInstance and the container
        /// all iterate it, so they see no editors until Initialize has run.
        /// </summary>
        private List<PropertyEditor> propertyEditors = new List<PropertyEditor>();

        #endregion

        #region Properties

        /// <summary>
        /// Null until Initialize sets it; CreateEditorControl and CreateDefaultInstance both depend
        /// on it.
        /// </summary>
        protected Type ExtensionType { get; private set; }
        /// <summary>
        /// When a subclass returns a type here, Initialize rejects any extension type not derived
        /// from it; null turns the check off.
        /// </summary>
        internal virtual Type ExpectedExtensionType => null;
        /// <summary>
        /// gets whether the message that says "There are no options"
        /// is hidden when there are no options
        /// </summary>
        internal virtual bool HideNoPropertiesMessage { get; } = false;

        #endregion

        #region Constructors

        internal ExtensionEditor()
        {
        }

        #endregion

        #region Public Properties

        /// <summary>
        /// Null until Initialize runs; it wraps the generated form in EditorControlContainer so raw
        /// values are processed before the form posts or renders.
        /// </summary>
        public ISimpleControl EditorControl { get; private set; }

        #endregion

        #region Protected Methods

        protected virtual void Initialize(Type extensionType)
        {
            if (this.initialized)
                throw new InvalidOperationException("Already Initialized");

            if (extensionType == null)
                throw new ArgumentNullException(nameof(extensionType));

            // IsSubclassOf is false for the expected type itself, so only types strictly derived
            // from it pass.
            if (this.ExpectedExtensionType != null && !extensionType.IsSubclassOf(this.ExpectedExtensionType))
                throw new ArgumentNullException($"{extensionType} is not a {this.ExpectedExtensionType}");

            // ExtensionType must be set before the container is built, because the container's
            // constructor calls CreateEditorControl, which reads it.
            this.initialized = true;
            this.ExtensionType = extensionType;
            this.EditorControl = new EditorControlContainer(this);
        }
        protected virtual PropertyEditor GetPropertyEditor(PropertyInfo propertyInfo)
        {
            // The first matching branch wins: a custom editor on the property, then credential
            // names, then suggestible values, then the property type. For example, an enum
            // property with SuggestibleValueAttribute gets the suggestable editor, not the enum
            // one.
            var editorType = propertyInfo.GetCustomAttribute<CustomEditorAttribute>()?.EditorType;
            if (editorType != null)
            {
                // The custom editor type must have a public constructor that takes the PropertyInfo.
                return (PropertyEditor)Activator.CreateInstance(editorType, propertyInfo);
            }
            else if (propertyInfo.Name == "CredentialName" && propertyInfo.DeclaringType.ImplementsInterface(typeof(IHasCredentials)))
            {
                // Applies only to a property named exactly CredentialName on a type that
                // implements IHasCredentials.
                return new CredentialsPropertyEditor(propertyInfo);
            }
            else if (propertyInfo.GetCustomAttribute<SuggestibleValueAttribute>() != null)
            {
                return new SuggestablePropertyEditor(propertyInfo);
            }
            else if (propertyInfo.PropertyType == typeof(bool))
            {
                return new BoolPropertyEditor(propertyInfo);
            }
            else if (propertyInfo.PropertyType == typeof(string))
            {
                return new StringPropertyEditor(propertyInfo);
            }
            else if (propertyInfo.PropertyType == typeof(System.Security.SecureString))
            {
                return new SecureStringPropertyEditor(propertyInfo);
            }
            else if (propertyInfo.PropertyType == typeof(string[]))
            {
                return new StringArrayPropertyEditor(propertyInfo);
            }
            else if (propertyInfo.PropertyType == typeof(int))
            {
                return new IntPropertyEditor(propertyInfo);
            }
            else if (propertyInfo.PropertyType.IsEnum)
            {
                return new EnumPropertyEditor(propertyInfo);
            }
            else
            {
                // unsupported type?
                return null;
            }
        }
        protected virtual ISimpleControl CreateEditorControl()
        {
            // Each property returned here is filtered below and kept only if an editor exists for
            // it, so properties of unsupported types get no form field.
            foreach (var propertyInfo in Serialization.Persistence.GetPersistentProperties(this.ExtensionType, false))
            {
                if (!propertyInfo.CanRead || !propertyInfo.CanWrite)
                    continue; // can't work w/ no accessors...

                var browsableAttribute = propertyInfo.GetCustomAttribute<BrowsableAttribute>();
                // A property with no BrowsableAttribute counts as browsable.
                if (browsableAttribute != null && !browsableAttribute.Browsable)
                    continue;

                var editor = this.GetPropertyEditor(propertyInfo);
                if (editor != null)
                {
                    // Editors are added in property enumeration order, which sets the order of the
                    // form fields.
                    this.propertyEditors.Add(editor);
                }
            }

            var control = new SimpleVirtualCompositeControl();
            // With no editors, a placeholder field is shown unless a subclass sets
            // HideNoPropertiesMessage.
            if (this.propertyEditors.Count > 0)
                control.Controls.Add(this.propertyEditors.Select(e => e.GetFormField()));
            else if (!this.HideNoPropertiesMessage)
                control.Controls.Add(new SlimFormField("Options:", "There are no editable options."));

            return control;
        }

        #endregion

        #region Public Methods

        /// <summary>
        /// Each editor reads its own property from instance by reflection, so instance has to be of
        /// ExtensionType.
        /// </summary>
        public virtual void BindToInstance(object instance)
        {
            foreach (var editor in this.propertyEditors)
                editor.BindToControl(instance);
        }
        public virtual void WriteToInstance(object instance)
        {
            foreach (var editor in this.propertyEditors)
                editor.WriteToInstance(instance);
        }
        public virtual object CreateDefaultInstance()
        {
            // Needs Initialize to have run and ExtensionType to have a public parameterless
            // constructor.
            return Activator.CreateInstance(this.ExtensionType);
        }

        #endregion

        #region Internal Methods

        internal static ExtensionEditor GetEditorInternal(Type type)
        {
            if (type == null)
                throw new ArgumentNullException(nameof(type));

            var editorType = type.GetCustomAttribute<CustomEditorAttribute>()?.EditorType;
            // A custom editor type must derive from ExtensionEditor and have a parameterless
            // constructor; without the attribute, the plain base editor is used.
            var editor = editorType == null ? new ExtensionEditor() : (ExtensionEditor)Activator.CreateInstance(editorType);
            editor.Initialize(type);
            return editor;
        }

        #endregion

        #region Nested Classes

        /// <summary>
        /// Presents the raw-value dictionary as an IComponentConfiguration; a name missing from the
        /// dictionary yields a value that wraps null.
        /// </summary>
        private class ComponentConfiguration : Privobex.Extensibility.IComponentConfiguration
        {
            private readonly IReadOnlyDictionary<string, string> dict;

            public ComponentConfiguration(IReadOnlyDictionary<string, string> dict)
            {
                this.dict = dict;
            }

            Privobex.Extensibility.ComponentConfigurationValue Privobex.Extensibility.IComponentConfiguration.this[string propertyName] => new Privobex.Extensibility.ComponentConfigurationValue(this.dict.GetValueOrDefault(propertyName));
            object Privobex.Extensibility.IComponentConfiguration.EditorContext => null;
        }

        /// <summary>
        /// separately encapsulates the whole ProcessAllValues, which need to be called once, in a a particular order
        /// that must occur reliably after the WriteHtml, but before everything rendered is done
        /// </summary>
        private class EditorControlContainer : ISimpleControlContainer, ISimplePostListener, ISimpleClientResourceConsumer
        {
            private ExtensionEditor editor;
            private ISimpleControl control;
            private bool processedAllValues;
            public EditorControlContainer(ExtensionEditor editor)
            {
                this.editor = editor;
                this.control = this.editor.CreateEditorControl();
            }

            /// <summary>
            /// Guarded by processedAllValues, so whichever of ProcessPost and WriteHtml runs first
            /// does the work and the other returns at once.
            /// </summary>
            private void EnsureProcessAllValues()
            {
                if (this.processedAllValues)
                    return;

                var rawValues = new Dictionary<string, string>();
                foreach (var ed in this.editor.propertyEditors)
                {
                    var raw = ed.GetRawValue();
                    // Editors with a null raw value are left out, so readers of the configuration
                    // see them as absent rather than empty; two editors sharing a property name
                    // would make Add throw.
                    if (raw != null)
                        rawValues.Add(ed.Property.Name, raw);
                }

                // All raw values are collected before any ProcessAllValues call, so each editor
                // can see every other editor's value.
                foreach (var ed in this.editor.propertyEditors)
                    ed.ProcessAllValues(new ComponentConfiguration(rawValues));

                this.processedAllValues = true;
            }

            void ISimplePostListener.ProcessPost(IList<Privobex.Web.ValidationResults> validationResults, ISimplePostControl postbackTrigger)
            {
                this.EnsureProcessAllValues();
            }

            void ISimpleControl.WriteHtml(Privobex.Web.SlimHtmlTextWriter writer)
            {
                // Processing runs before the inner control writes HTML, so editors can adjust
                // their controls from other values first.
                this.EnsureProcessAllValues();
                this.control.WriteHtml(writer);
            }

            IEnumerable<ISimpleControl> ISimpleControlContainer.GetChildControls()
            {
                // Returns the inner control's children when it is a container, otherwise the inner
                // control itself, so post handling reaches each field.
                return (this.control as ISimpleControlContainer)?.GetChildControls() ?? new ISimpleControl[] { this.control };
            }

            IEnumerable<Privobex.Web.ClientResources.ClientResource> ISimpleClientResourceConsumer.GetClientResources()
            {
                return (this.control as ISimpleClientResourceConsumer)?.GetClientResources() ?? Enumerable.Empty<Privobex.Web.ClientResources.ClientResource>();
            }
        }

        #endregion
    }
}
