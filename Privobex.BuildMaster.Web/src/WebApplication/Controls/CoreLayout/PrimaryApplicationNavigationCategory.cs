/*
 * Eleven navigation categories, such as Overview, Builds, Deploy and Settings, for an
 * application's primary navigation.
 */
namespace Privobex.BuildMaster.Web.WebApplication.Controls.CoreLayout
{
    public enum PrimaryApplicationNavigationCategory
    {
        Overview,
        Builds,
        DeploymentPlans,
        Workflows,
        ConfigurationAndDatabases,
        Settings,
        Deploy,
        Release,
        Scripts,
        Configuration,
        Database
    }
}
