namespace Privobex.BuildMaster.Data.Tables;

/// <summary>
/// A row of RetentionPolicyExecutions, with the columns its readers use.
/// </summary>
public sealed partial class RetentionPolicyExecutions
{
}
