/*
 * Abstract base for operations that act through a git service connection. It holds the settings
 * shared by its subclasses: the name of the repository secure resource to use, plus optional user
 * name, password, namespace and repository values. Their placeholders say the connection's own
 * values apply when these are left blank.
 */
using System.ComponentModel;
using System.Linq;
using System.Security;
using Privobex.Agents;
using Privobex.Diagnostics;
using Privobex.Documentation;
using Privobex.ExecutionEngine.Executer;
using Privobex.Extensibility;
using Privobex.Extensibility.Credentials;
using Privobex.Extensibility.Git;
using Privobex.Extensibility.Operations;
using Privobex.Extensibility.SecureResources;
using Privobex.Web;

#nullable enable

namespace Privobex.Extensions.Operations
{
    public abstract class GitServiceOperation : ExecuteOperation
    {
        /// <summary>
        /// Protected, so only subclasses can be created.
        /// </summary>
        protected GitServiceOperation()
        {
        }

        /// <summary>
        /// Defaults to the $Repository variable. Subclasses look this name up as a GitRepository
        /// secure resource in ExecuteAsync and fail the run when it is missing or is not a
        /// GitServiceRepository.
        /// </summary>
        [ScriptAlias("From")]
        [DisplayName("Repository connection")]
        [DefaultValue("$Repository")]
        [SuggestableValue(typeof(SecureResourceSuggestionProvider<GitRepository>))]
        [DisplayIndex(-1)]
        public string? ResourceName { get; set; }

        [Category("Connection/Identity")]
        [ScriptAlias("UserName")]
        [DisplayName("User name")]
        [PlaceholderText("Use Username from repository connection")]
        public string? UserName { get; set; }

        /// <summary>
        /// Kept as a SecureString, unlike the plain-string user name.
        /// </summary>
        [Category("Connection/Identity")]
        [ScriptAlias("Password")]
        [DisplayName("Password")]
        [PlaceholderText("Use Password from repository connection")]
        public SecureString? Password { get; set; }

        [Category("Connection/Identity")]
        [ScriptAlias("Namespace")]
        [DisplayName("Namespace name")]
        [PlaceholderText("Use namespace from repository connection")]
        public string? NamespaceName { get; set; }

        [Category("Connection/Identity")]
        [ScriptAlias("Repository")]
        [DisplayName("Repository name")]
        [PlaceholderText("Use repository from repository connection")]
        public string? RepositoryName { get; set; }
    }
}
