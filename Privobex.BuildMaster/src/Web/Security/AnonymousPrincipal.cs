/*
 * Represents a caller with no signed-in user as one shared principal. It has a generic identity
 * with no roles, never reports membership in any group, and compares equal to other directory
 * users or principals by name alone.
 */
using System;
using System.Security.Principal;
using Privobex.Extensibility.UserDirectories;

namespace Privobex.BuildMaster.Web.Security
{
    public sealed class AnonymousPrincipal : GenericPrincipal, IUserDirectoryUser, IUserDirectoryPrincipal, IEquatable<IUserDirectoryUser>, IEquatable<IUserDirectoryPrincipal>
    {
        /// <summary>
        /// Being private, this constructor leaves Instance as the only object of this type.
        /// </summary>
        private AnonymousPrincipal() : base(new GenericIdentity("Anonymous User"), PrivobexLib.EmptyArray<string>())
        {
        }

        public static readonly AnonymousPrincipal Instance = new AnonymousPrincipal();

        public string DisplayName => "Anonymous User";
        public string EmailAddress => null;
        public string Name => "Anonymous";

        /// <summary>
        /// The cast requires other to also implement IUserDirectoryPrincipal, so comparison uses
        /// "Anonymous" rather than the identity's "Anonymous User".
        /// </summary>
        public bool Equals(IUserDirectoryUser other) => this.Name == ((IUserDirectoryPrincipal)other).Name;
        public bool Equals(IUserDirectoryPrincipal other) => this.Name == other.Name;
        public bool IsMemberOfGroup(string groupName) => false;
        public System.Threading.Tasks.ValueTask<bool> IsMemberOfGroupAsync(string groupName, System.Threading.CancellationToken cancellationToken = default) => new System.Threading.Tasks.ValueTask<bool>(false);
    }
}
