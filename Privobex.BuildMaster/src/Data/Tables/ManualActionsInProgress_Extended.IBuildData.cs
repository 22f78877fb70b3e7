namespace Privobex.BuildMaster.Data.Tables;

/// <summary>
/// A manual action waits in a build's run, so the open tasks page links to the build page from it.
/// </summary>
public sealed partial class ManualActionsInProgress_Extended : IBuildData
{
    public int? Build_Id { get; set; }
    public string Release_Number { get; set; }

    int IBuildData.Build_Id => this.Build_Id ?? 0;
    int IBuildData.Application_Id => this.Application_Id ?? 0;
}
