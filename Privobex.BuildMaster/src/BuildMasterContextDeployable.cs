namespace Privobex.BuildMaster;

/// <summary>
/// The deployable older callers ask of any <see cref="IBuildMasterContext"/>: the context's own when it is
/// a generic context (which carries one), else none.
/// </summary>
public static class BuildMasterContextDeployable
{
    extension(IBuildMasterContext context)
    {
        public int? DeployableId => (context as Extensibility.IGenericBuildMasterContext)?.DeployableId;
    }
}
