namespace Privobex.BuildMaster.Data.Tables;

public sealed partial class Releases_Extended
{
    /// <summary>The slim record of this release, copied from the columns both rows share.</summary>
    public Releases_Slim ToSlim() => new()
    {
        Application_Id = this.Application_Id,
        Application_Name = this.Application_Name,
        CancelledBy_User_Name = this.CancelledBy_User_Name,
        CancelledOn_Date = this.CancelledOn_Date,
        CancelledReason_Text = this.CancelledReason_Text,
        CreatedBy_User_Name = this.CreatedBy_User_Name,
        CreatedOn_Date = this.CreatedOn_Date,
        Furthest_Build_Number = this.Furthest_Build_Number,
        ModifiedBy_User_Name = this.ModifiedBy_User_Name,
        ModifiedOn_Date = this.ModifiedOn_Date,
        Notes_Text = this.Notes_Text,
        Pipeline_Color = this.Pipeline_Color,
        Pipeline_Id = this.Pipeline_Id,
        Pipeline_Name = this.Pipeline_Name,
        ReleaseStatus_Name = this.ReleaseStatus_Name,
        ReleaseTemplate_Name = this.ReleaseTemplate_Name,
        Release_Id = this.Release_Id,
        Release_Name = this.Release_Name,
        Release_Number = this.Release_Number,
        Release_Sequence = this.Release_Sequence,
        Target_Date = this.Target_Date,
        Workflow_Id = this.Workflow_Id,
    };
}
