using System.Web;
namespace Privobex.BuildMaster.Web.Security
{
    /// <summary>
    /// Callers run the check through ValidatePrivileges, which returns nothing.
    /// </summary>
    public interface IPrivilegesValidater
    {
        /// <summary>
        /// Method to check privileges.
        /// </summary>
        void ValidatePrivileges();
    }
}
