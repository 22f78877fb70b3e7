using System;

namespace Privobex.BuildMaster.Web.Controls.Extensions.Internal
{
    /// <summary>
    /// Custom context for IDatabaseConnectionEditor editors.
    /// </summary>
    public sealed class DatabaseConnectionEditorContext : ExtensionEditorContext
    {
        /// <summary>
        /// Initializes a new insance of DatabaseConntectionEditorContext class.
        /// </summary>
        /// <param name="applicationId">The applicationId value.</param>
        public DatabaseConnectionEditorContext(int applicationId)
        {
            // Fixed at construction; this property has no setter.
            this.ApplicationId = applicationId;
        }

        /// <summary>
        /// Gets the application id value.
        /// </summary>
        public int ApplicationId { get; }
    }
}
