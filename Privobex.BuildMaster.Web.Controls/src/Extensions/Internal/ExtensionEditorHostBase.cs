using System;
using System.Linq;
using System.Reflection;
using System.Web;
using System.Web.UI;
using System.Web.UI.WebControls;
using static Privobex.BuildMaster.Data.Domains;
using Privobex.BuildMaster.Extensibility.Configurers.Extension;
using Privobex.BuildMaster.Extensibility.EventListeners;
using Privobex.BuildMaster.Extensibility.Providers;
using Privobex.BuildMaster.Extensibility.Recipes;
using Privobex.BuildMaster.Extensibility.Variables;
using Privobex.Serialization;
using Privobex.Web;
using Privobex.Web.Controls;
using Privobex.Web.Controls.ButtonLinks;
using Privobex.Web.Controls.SimpleHtml;

namespace Privobex.BuildMaster.Web.Controls.Extensions.Internal
{
    public sealed class ExtensionSavedEventArgs<T> : EventArgs
    {
        /// <summary>
        /// Internal constructor: only hosts in this assembly raise the saved event.
        /// </summary>
        internal ExtensionSavedEventArgs(T extension)
        {
            this.Extension = extension;
        }

        public T Extension { get; }
    }
    /// <summary>
    /// Requires investigation.  DO NOT USE IN EXTENSION DEVELOPMENT.
    /// </summary>
    public abstract class ExtensionEditorHostBase<T> : WebControl
    {
        /// <summary>
        /// Set on the first Initialize call. A second call throws, and OnLoad throws if there was
        /// none.
        /// </summary>
        private bool initialized;
        /// <summary>
        /// Decides whether OnLoad fills in default values or binds an existing instance.
        /// </summary>
        private bool initializedNew;
        private InfoBox ctlInfoBox;

        public event EventHandler<ExtensionSavedEventArgs<T>> ExtensionSaved;

        public event UnhandledExceptionEventHandler ExtensionSaveError;

        public Type ExtensionType { get; private set; }

        /// <summary>
        /// Gets the HTML tag that the WebControl associates with, which returns HtmlTextWriterTag.Div.
        /// </summary>
        protected override HtmlTextWriterTag TagKey
        {
            get
            {
                return HtmlTextWriterTag.Div;
            }
        }
        /// <summary>
        /// <para>
        /// Returns the Extension instance, which will be based on the default ctor if
        /// InitializeNew was called, or will be deserialized when InitializeExisting was called.
        /// </para>
        /// <para>
        /// This returns null until the OnLoad method has completed.
        /// </para>
        /// </summary>
        protected T Extension { get; private set; }
        protected virtual Button SaveButton { get; private set; }
        protected virtual bool DisplayErrorsAsModal
        {
            get
            {
                return true;
            }
        }
        /// <summary>
        /// Returns true if a custom editor was specified in the Extension using CustomEditorAttribute.
        /// </summary>
        public virtual bool UsingCustomEditor
        {
            get;
            private set;
        }
        protected internal virtual ExtensionEditorBase<T> ExtensionEditor { get; private set; }

        /// <summary>
        /// Uses the editor associated with extensionType to initialize the control and displays empty editing fields.
        /// </summary>
        /// <param name="extensionType">The extension type to create</param>
        protected void InitializeNew(Type extensionType)
        {
            if (extensionType == null)
                throw new ArgumentNullException("extensionType");

            // Must be set before Initialize, which fixes the button text and runs the create
            // check.
            this.initializedNew = true;

            this.Initialize(default(T), null, extensionType);
            // A type with no persisted properties, no custom editor, and not a variable, event
            // listener or recipe (whose host asks for what its interfaces name) has nothing to
            // edit. It is created and saved at once, and the saved event is raised with it.
            if (!Persistence.GetPersistentProperties(extensionType, true).Any() &&
                extensionType.GetCustomAttribute<CustomEditorAttribute>() == null && 
                !typeof(VariableBase).IsAssignableFrom(extensionType) &&
                !typeof(EventListenerBase).IsAssignableFrom(extensionType) &&
                !typeof(RecipeBase).IsAssignableFrom(extensionType))
            {
                this.Extension = this.CreateExtensionFromExtensionEditor();
                this.SaveExtension();
                this.OnExtensionSaved(new ExtensionSavedEventArgs<T>(this.Extension));
            }
        }
        /// <summary>
        /// Deserializes the specified Extension XML and uses the specified extensionType to initialize.
        /// The associated editor will populate the editing fields with the initial values from the deserialized instance.
        /// </summary>
        /// <param name="extensionXml">The serialized Extension XML to use.</param>
        protected void InitializeExisting(string extensionXml)
        {
            // Null and empty both raise ArgumentNullException.
            if (string.IsNullOrEmpty(extensionXml))
                throw new ArgumentNullException("extensionXml");

            this.initializedNew = false;
            this.Initialize(default(T), extensionXml, null);
        }
        /// <summary>
        /// Initializes the control with the specified Extension instance.
        /// The associated editor will populate the editing fields with the initial values from this instance.
        /// </summary>
        /// <param name="extension">The Extension instance to use.</param>
        protected void InitializeExistingInstance(T extension)
        {
            if (extension == null)
                throw new ArgumentNullException("extension");

            this.initializedNew = false;
            this.Initialize(extension, null, null);
        }

        protected override void CreateChildControls()
        {
            // The editor comes first, then a container holding the save button and a close link.
            this.Controls.Add(
                this.ExtensionEditor,
                new Div(this.SaveButton, new CloseModalButtonLink()) { Class = "action-button-container" }
            );
        }
        protected virtual ExtensionEditorBase<T> InstantiateExtensionEditor()
        {
            ExtensionEditorBase<T> ee = null;
            //look for CustomEditorAttribute
            var att = this.ExtensionType.GetCustomAttribute<CustomEditorAttribute>();
            if (att != null)
            {
                // When EditorType is null, or the type does not derive from
                // ExtensionEditorBase<T>, ee stays null and the throw below fires.
                if (att.EditorType != null)
                    ee = Activator.CreateInstance(att.EditorType) as ExtensionEditorBase<T>;
                if (ee == null)
                    throw new InvalidOperationException(string.Format("The custom editor defined for {0} must implement ExtensionEditorBase<{1}>.", this.ExtensionType.Name, typeof(T).Name));

                this.UsingCustomEditor = true;
            }
            else
            {
                ee = this.CreateGenericExtensionEditor(this.ExtensionType);
                if (ee == null)
                    throw new InvalidOperationException("CreateGenericExtensionEditor must return an instance.");
            }

            return ee;
        }
        /// <summary>
        /// Creates the Instance for the ExtensionEditor control that will be used to generate fields for the specified extensionType.
        /// This is used when the Extension Editor does not contain a Custom Editor attribute.
        /// </summary>
        /// <returns>Returns a new Instance of an ExtensionEditorBase class.</returns>
        protected virtual ExtensionEditorBase<T> CreateGenericExtensionEditor(Type extensionType)
        {
            return new GenericExtensionEditor<T>(extensionType);
        }
        /// <summary>
        /// Creates the T Extension instance after the data has been bound with the editor fields. This should replace the Extension property's value.
        /// </summary>
        /// <returns>An instance of Extension.</returns>
        protected virtual T CreateExtensionFromExtensionEditor()
        {
            return this.ExtensionEditor.CreateFromForm();
        }
        /// <summary>
        /// Saves the Extension. All required information should be taken from the Extension property.
        /// </summary>
        protected abstract void SaveExtension();
        /// <summary>
        /// Returns the friendly name of the Extension (ex: Provider, Action, etc.)
        /// </summary>
        protected internal abstract string FriendlyExtensionComponentName { get; }
        protected abstract ExtensionEditorContext CreateEditorContext();

        protected override void OnLoad(EventArgs e)
        {
            // Initialization must happen before Load, because the editor, the button and the info
            // box are all created there.
            if (!this.initialized)
                throw new InvalidOperationException("One of the initializations (InitializeNew or InitializeExisting) must be called before the Control is loaded; ideally, this is in the Page's Init method.");

            // Only the first request fills the fields; on postback the fields come back from the
            // posted form.
            if (!this.Page.IsPostBack)
            {
                if (this.initializedNew)
                    this.ExtensionEditor.InitializeDefaultValues();
                else
                    this.ExtensionEditor.BindToForm(this.Extension);
            }

            base.OnLoad(e);
        }
        protected override void OnPreRender(EventArgs e)
        {
            // The info box is hidden until some message changes its type from Empty.
            if (ctlInfoBox != null)
                ctlInfoBox.Visible = (ctlInfoBox.BoxType != InfoBoxType.Empty);

            base.OnPreRender(e);
        }
        protected virtual void OnExtensionSaved(ExtensionSavedEventArgs<T> e)
        {
            var handler = this.ExtensionSaved;
            if (handler != null) handler(this, e);
        }
        protected virtual void OnExtensionSaveError(UnhandledExceptionEventArgs e)
        {
            var handler = this.ExtensionSaveError;
            if (handler != null) handler(this, e);
            else
            {
                // Used only when nobody handles ExtensionSaveError; the message is HTML-encoded
                // before it is shown.
                var ex = (Exception)e.ExceptionObject;
                this.SetInfoBoxMessage(InfoBoxType.Error, "<p>An error occurred while saving: " + HttpUtility.HtmlEncode(ex.Message) + "</p>");
            }
        }

        private void Initialize(T extension, string extensionXml, Type extensionType)
        {
            if (this.initialized)
                throw new InvalidOperationException("Already initialized");

            this.initialized = true;
            // The parameter name in this exception refers to extensionXml even when all three
            // inputs are missing.
            if (extensionType == null && string.IsNullOrEmpty(extensionXml) && extension == null)
                throw new ArgumentNullException("extensionXml");

            // initialize the extension based on the type if ctor based on instance or xml serializer
            if (extensionType != null)
                this.ExtensionType = extensionType;
            else if (extension != null)//If extension instance is previously created, use it for editing.
            {
                this.Extension = extension;
                this.ExtensionType = this.Extension.GetType();//Extract type for information purposes.
            }
            else if ((this.Extension = this.DeserializeAndTryFixSourceRepoRubbish(extensionXml)) == null)
                throw new ArgumentException("Could not deserialize extension.", "extensionXml");
            else
                this.ExtensionType = this.Extension.GetType();

            //Find the editor.
            this.ExtensionEditor = this.InstantiateExtensionEditor();

            // A type was given only when creating a new extension, so the button reads "Create"
            // then; otherwise it reads "Save".
            this.SaveButton = new Button()
            {
                Text = (extensionType == null ? "Save" : "Create") + " " + this.FriendlyExtensionComponentName,
                CssClass = "button solid blue"
            };
            this.SaveButton.Click += (s, e) =>
            {
                // Server-side check for when client-side validation did not run.
                if (!this.Page.IsValid)
                    return;//if user has javascript disabled and bypasses client-side validation.

                this.Extension = this.CreateExtensionFromExtensionEditor();

                var valargs = this.ExtensionEditor.DoValidateBeforeSave(this.Extension);
                // A warning blocks only the first attempt. The "Warned" ViewState flag lets the
                // next click save. Errors always block.
                if (valargs.ValidLevel == ValidationLevel.Valid || YN.Yes.Equals(this.ViewState["Warned"]))
                {
                    try
                    {
                        this.SaveExtension();
                    }
                    catch (Exception ex)
                    {
                        // On failure the saved event is not raised and Extension keeps the unsaved
                        // instance.
                        this.OnExtensionSaveError(new UnhandledExceptionEventArgs(ex, false));
                        return;
                    }
                    this.OnExtensionSaved(new ExtensionSavedEventArgs<T>(this.Extension));
                }
                else if (valargs.ValidLevel == ValidationLevel.Error)
                {
                    this.SetInfoBoxMessage(InfoBoxType.Error, "<p>" + HttpUtility.HtmlEncode(valargs.Message) + "</p><p>This must be corrected before continuing.</p>");
                }
                else if (valargs.ValidLevel == ValidationLevel.Warning)
                {
                    // The script asks the user to confirm before leaving the page while a warning
                    // is pending. Clicking the save button, or a submit input right after it,
                    // clears that prompt.
                    this.SetInfoBoxMessage(InfoBoxType.Warning, "<p>" + HttpUtility.HtmlEncode(valargs.Message) + "</p><p>To ignore this and continue anyway, click " + this.SaveButton.Text + " below.</p>" + 
                        "<script type=\"text/javascript\"> window.onbeforeunload = function(){ return 'Your changes will not be saved unless you click \"" + this.SaveButton.Text + "\" below.'; }; " +
                        "$(document).ready(function(){ $('#" + this.SaveButton.ClientID + "').next('input:submit').andSelf().click(function(){ window.onbeforeunload = null; }); }); </script>");
                    this.ViewState["Warned"] = YN.Yes;
                }
            };

            // The context must exist before child controls are built, since editors read it.
            var context = this.CreateEditorContext();
            if (context == null)
                throw new InvalidOperationException("CreateEditorContext must return an instance.");

            this.ExtensionEditor.SetEditContext(context);

            this.ctlInfoBox = new InfoBox(InfoBoxType.Empty) { Visible = true };

            // The info box goes at index 0 so it renders before the editor. Its first child must
            // be the LiteralControl that SetInfoBoxMessage writes into.
            this.Controls.AddAt(0, this.ctlInfoBox);
            this.ctlInfoBox.Controls.Add(new LiteralControl());

            // Fields are built now, during Init, so that posted values and ViewState can be loaded
            // into them.
            this.ExtensionEditor.CallEnsureChildControls();

            this.EnsureChildControls();

            // This check runs on every request. Its message is shown, but it does not stop saving.
            var createValidation = this.ExtensionEditor.DoValidateBeforeCreate(this.ExtensionType);
            if (createValidation.ValidLevel == ValidationLevel.Error)
            {
                this.SetInfoBoxMessage(InfoBoxType.Error, "<p>An error occurred.</p><p>" + HttpUtility.HtmlEncode(createValidation.Message) + "</p><p>This must be corrected before continuing.</p>");
            }
            else if (createValidation.ValidLevel == ValidationLevel.Warning)
            {
                this.SetInfoBoxMessage(InfoBoxType.Warning, "<p>" +  HttpUtility.HtmlEncode(createValidation.Message) + "</p><p>This may result in errors.</p>");
            }
        }
        /// <summary>
        /// Replaces any earlier message, so only the latest one is shown.
        /// </summary>
        private void SetInfoBoxMessage(InfoBoxType boxType, string message)
        {
            this.ctlInfoBox.BoxType = boxType;
            ((LiteralControl)this.ctlInfoBox.Controls[0]).Text = message;
        }
        private T DeserializeAndTryFixSourceRepoRubbish(string extensionXml)
        {
            // As of Dec 11, 2017 due to SourceRepositorySerializer being changed to use "Repository" instead of "SourceRepository"
            // for its element name, it is possible that extension editors are broken for IMultipleRepositoryProvider-based extensions.

            try
            {
                // Only a failure whose message mentions SourceRepository is retried; every other
                // exception passes through.
                return (T)Persistence.DeserializeFromPersistedObjectXml(extensionXml);
            }
            catch (Exception ex) when (ex.Message.Contains("Element SourceRepository was not expected"))
            {
                var doc = System.Xml.Linq.XElement.Parse(extensionXml);
                var sourceRepositorySerializer = new BuildMaster.Extensibility.Providers.SourceControl.SourceRepositorySerializer();
                // First throws if there is no Repositories element. That element is read with the
                // repository serializer, then removed so the rest of the XML deserializes
                // normally.
                var repositoriesElement = doc.Descendants("Repositories").First();
                var repositoriesValue = (BuildMaster.Extensibility.Providers.SourceControl.SourceRepository[])sourceRepositorySerializer.Deserialize(repositoriesElement);
                repositoriesElement.Remove();

                var instance = (BuildMaster.Extensibility.Providers.SourceControl.IMultipleRepositoryProvider)Persistence.DeserializeFromPersistedObjectXml(doc.ToString());
                instance.Repositories = repositoriesValue;
                // The cast throws if the deserialized type does not implement
                // IMultipleRepositoryProvider or is not a T.
                return (T)instance;
            }
        }
    }
}
