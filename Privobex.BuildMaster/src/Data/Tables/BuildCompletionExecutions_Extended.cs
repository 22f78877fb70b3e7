namespace Privobex.BuildMaster.Data.Tables;

/// <summary>
/// A row of BuildCompletionExecutions_Extended, with the columns its readers use.
/// </summary>
public sealed partial class BuildCompletionExecutions_Extended
{
}
