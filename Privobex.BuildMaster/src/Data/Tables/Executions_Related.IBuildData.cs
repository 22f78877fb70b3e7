namespace Privobex.BuildMaster.Data.Tables;

/// <summary>
/// A build's run is a build's data, as the execution pages link to the build page from it; a run
/// of no build gives 0 ids.
/// </summary>
public sealed partial class Executions_Related : IBuildData
{
    public string Release_Number { get; set; }

    int IBuildData.Build_Id => this.Build_Id ?? 0;
    int IBuildData.Application_Id => this.Application_Id ?? 0;
}
