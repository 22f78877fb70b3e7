/*
 * Marks an object that exposes an optional application id for security checks.
 */
namespace Privobex.BuildMaster.Web.Security
{
    internal interface ISecuredByApplication
    {
        int? ApplicationId { get; }
    }
}
