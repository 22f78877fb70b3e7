using System.Collections.Generic;

namespace Privobex.BuildMaster.Applications;

/// <summary>
/// A release template: the pipeline and deployables a new release of an application starts from,
/// stored as JSON in a raft item.
/// </summary>
public sealed class ReleaseTemplate
{
    public string Name { get; set; }
    public string Pipeline { get; set; }
    public IList<ReleaseDeployableTemplate> Deployables { get; set; }
}
