/*
 * An exception naming a user that could not be found, optionally with the directory.
 */
using System;

namespace Privobex.BuildMaster.Web.Security
{
    public sealed class UserNotFoundException : Exception
    {
        public UserNotFoundException(string userName)
        {
            this.UserName = userName;
        }
        public string UserName { get; }
        /// <summary>
        /// Init-only, so it is set only by an object initializer.
        /// </summary>
        public string DirectoryName { get; init; }
    }
}
