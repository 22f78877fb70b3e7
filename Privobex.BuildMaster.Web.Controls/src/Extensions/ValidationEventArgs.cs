using System;

namespace Privobex.BuildMaster.Web.Controls.Extensions
{
    /// <summary>
    /// This class is used for the ValidateBeforeSave and ValidateBeforeCreate events in an ExtensionEditorBase.
    /// <para>Use this to perform custom validation defined by the user control.</para>
    /// </summary>
    /// <typeparam name="TExtension">The type of extension being validated.</typeparam>
    public sealed class ValidationEventArgs<TExtension> : EventArgs
    {
        /// <summary>
        /// Initializes a new instance matching the specified Extension instance. Custom validation pertaining
        /// to this instance can be specified.
        /// </summary>
        /// <param name="extension">The specified Extension that is about to be saved.</param>
        public ValidationEventArgs(TExtension extension)
        {
            // This constructor is for before-save checks, where an instance exists; ExtensionType
            // is taken from its runtime type, not from TExtension.
            if (extension == null)
                throw new ArgumentNullException("extension");

            this.Extension = extension;
            this.ExtensionType = extension.GetType();
        }
        /// <summary>
        /// Initializes a new instance specifying the provided extension type and bypassing specific
        /// extension type. Custom validation pertaining to the extension's Type can be specified.
        /// </summary>
        /// <param name="extensionType">The type of extension being saved.</param>
        public ValidationEventArgs(Type extensionType)
        {
            // This constructor is for before-create checks; Extension keeps its default value,
            // which is null for reference types.
            if (extensionType == null)
                throw new ArgumentNullException("extensionType");

            this.ExtensionType = extensionType;
        }

        /// <summary>
        /// The type of Extension being validated.
        /// </summary>
        public Type ExtensionType { get; private set; }
        /// <summary>
        /// The instance of the Extension being validated.
        /// Will return null if the event occurred before an instance has been created.
        /// </summary>
        public TExtension Extension { get; private set;}
        /// <summary>
        /// Gets or sets the validation message.
        /// </summary>
        public string Message { get; set; }
        /// <summary>
        /// The validation level that is becoming associated with this Extension.
        /// </summary>
        public ValidationLevel ValidLevel { get; set; }
    }
}
