/*
 * Immutable pairing of a deployable id with an optional referenced application id and release
 * number, which stay null unless passed to the constructor.
 */
namespace Privobex.BuildMaster
{
    public sealed class ReleaseDeployable
    {
        public ReleaseDeployable(int deployableId, int? referencedApplicationId = null, string referencedReleaseNumber = null)
        {
            this.DeployableId = deployableId;
            this.ReferencedApplicationId = referencedApplicationId;
            this.ReferencedReleaseNumber = referencedReleaseNumber;
        }

        public int DeployableId { get; }
        public int? ReferencedApplicationId { get; }
        public string ReferencedReleaseNumber { get; }
    }
}
