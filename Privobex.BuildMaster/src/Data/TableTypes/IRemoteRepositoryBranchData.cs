using Privobex.Data;

namespace Privobex.BuildMaster.Data.TableTypes;

/// <summary>
/// A row of the procedure's table-valued argument; only the columns are declared here.
/// </summary>
public interface IRemoteRepositoryBranchData : ITableValuedInput
{
    string GitBranch_Name { get; }
    string GitCommit_Hash { get; }
    YNIndicator OpenPullRequest_Indicator { get; }
}
