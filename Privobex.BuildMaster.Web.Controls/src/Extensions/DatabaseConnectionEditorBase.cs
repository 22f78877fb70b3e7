using System.Web.UI;
using Privobex.BuildMaster.Extensibility.DatabaseConnections;
using Privobex.BuildMaster.Web.Controls.Extensions.Internal;

namespace Privobex.BuildMaster.Web.Controls.Extensions
{
    /// <summary>
    /// Provides the base class for extension editors used with a database connection.
    /// </summary>
    /// <tags>extension-editor</tags>
    public abstract class DatabaseConnectionEditorBase : ExtensionEditorBase<DatabaseConnection>
    {
        /// <summary>
        /// Editor base for database connections; editing context is not used.
        /// </summary>
        protected DatabaseConnectionEditorBase()
        {
        }

        /// <summary>
        /// Ignores the context, so database connection editors get no pipeline or stage.
        /// </summary>
        internal override void SetEditContext(ExtensionEditorContext context)
        {
        }
    }
}
