using Privobex.Data;

namespace Privobex.BuildMaster.Data.Tables;

public sealed partial class Applications_Extended
{
    public YNIndicator IssueTracking_AllowBuildMasterIssues_Indicator { get; set; }
}
