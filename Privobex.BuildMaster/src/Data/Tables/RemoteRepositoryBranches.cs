using Privobex.Data;

namespace Privobex.BuildMaster.Data.Tables;

/// <summary>
/// A row of RemoteRepositoryBranches, with the columns its readers use.
/// </summary>
public sealed partial class RemoteRepositoryBranches
{
    public string GitBranch_Name { get; set; }
    public string GitCommit_Hash { get; set; }
    public YNIndicator OpenPullRequest_Indicator { get; set; }
}
