using System.Collections.Generic;
using System.Linq;
using Privobex.BuildMaster.Data.Tables;

namespace Privobex.BuildMaster.DataModels;

// What the release and application overview pages read besides the members above.
public sealed partial class ApplicationModel
{
    private IReadOnlyList<Deployables> deployables;

    /// <summary>
    /// The application's own deployables (the older way an application was split into parts), read once.
    /// </summary>
    public IReadOnlyList<Deployables> Deployables => this.deployables ??= this.Db.Applications_GetDeployables( this.ApplicationId ).ToList();
}
