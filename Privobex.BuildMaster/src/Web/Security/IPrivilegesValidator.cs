/*
 * Single operation that validates privileges, taking no arguments and returning nothing.
 */
namespace Privobex.BuildMaster.Web.Security;

public interface IPrivilegesValidator
{
    void ValidatePrivileges();
}
