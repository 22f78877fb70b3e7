namespace Privobex.BuildMaster.Applications
{
    /// <summary>
    /// Options for default deployable when none are specified by user.
    /// </summary>
    public enum DefaultDeployableOption
    {
        /// <summary>
        /// This deployment will be sync'd to the same version as the specified deployable release and any other required deployables.
        /// </summary>
        SpecificVersions,
        /// <summary>
        /// This deployment will be sync'd to the version of the deployable release that was deployed before the specified deployable release and any other required deployables.
        /// </summary>
        PreviousRelease,
        /// <summary>
        /// This deployment will be sync'd to the the version of the same deployable release that was deployed before the specified deployable release and any other required deployables.
        /// </summary>
        PreviousReleaseSameTemplate
    }
}
