/*
 * Adds six persisted boolean flags to the web handler API key, named for infrastructure viewing
 * and updating and for the variables, deployment, CI badge and application management APIs.
 */
using Privobex.Serialization;
using Privobex.Web.Handlers;

namespace Privobex.BuildMaster.ApiKeys;

[SlimSerializable]
public class ApiKey : Privobex.Web.Handlers.ApiKey
{
    [Persistent]
    public bool CanViewInfrastructure { get; set; }
    [Persistent]
    public bool CanUpdateInfrastructure { get; set; }
    [Persistent]
    public bool AllowVariablesManagementApi{get; set;}
    [Persistent]
    public bool AllowReleaseAndPackageDeploymentApi{get; set;}
    [Persistent]
    public bool AllowCIBadgeApi{get; set;}
    [Persistent]
    public bool AllowApplicationManagementApi{get; set;}
}
