/*
 * Expose an optional application or environment id that scopes an entity.
 */
namespace Privobex.BuildMaster.Web.Security
{
    public interface IScopedByApplication
    {
        int? ApplicationId { get; }
    }
}
namespace Privobex.BuildMaster.Web.Security
{
    public interface IScopedByEnvironment
    {
        int? EnvironmentId { get; }
    }
}
