/*
 * Marks an object that exposes an optional environment id for security checks.
 */
namespace Privobex.BuildMaster.Web.Security
{
    internal interface ISecuredByEnvironment
    {
        int? EnvironmentId { get; }
    }
}
