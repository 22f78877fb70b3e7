/*
 * Target server modes, where NotSet = -1 lies outside the 0–4 range.
 */
namespace Privobex.BuildMaster.Pipelines;

public enum DefaultTargetServerContext
{
    None,
    Specific,
    AllInEnvironment,
    RolesAndEnvironment,
    RoleAsPool,
    NotSet = -1
}
