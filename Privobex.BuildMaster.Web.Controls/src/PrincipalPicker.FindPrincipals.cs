using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Privobex.BuildMaster.Web.Security;
using Privobex.Extensibility.UserDirectories;
using Privobex.Web.Handlers;

namespace Privobex.BuildMaster.Web.Controls
{
    public sealed partial class PrincipalPicker
    {
        /// <summary>
        /// The picker's search: the users and groups (as <paramref name="typeFilter"/>'s bits allow)
        /// whose names match <paramref name="term"/> in the directory (0 for the current one), as the
        /// list's items (id is the name the picker stores).
        /// </summary>
        [AjaxMethod]
        private static async Task<object> FindPrincipals(string term, int typeFilter, int directoryId)
        {
            if (!WebUserContext.IsAvailable)
                throw new System.Security.SecurityException();

            var directory = directoryId == 0 ? WebUserContext.CurrentUserDirectory : Factory.CreateUserDirectory(directoryId);
            var filter = (PrincipalPickerFilter)typeFilter;

            var principals = new List<IUserDirectoryPrincipal>();
            if ((filter & PrincipalPickerFilter.User) != 0)
                principals.AddRange(await directory.FindUsersAsync(term).ToListAsync().ConfigureAwait(false));
            if ((filter & PrincipalPickerFilter.Group) != 0)
                principals.AddRange(await directory.FindGroupsAsync(term).ToListAsync().ConfigureAwait(false));

            return principals
                .Select(p => new { id = p.Name, text = p.DisplayName ?? p.Name, type = p is IUserDirectoryGroup ? "G" : "U" })
                .ToList();
        }
    }
}
