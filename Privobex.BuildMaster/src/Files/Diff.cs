using DiffMatchPatch;

namespace Privobex.BuildMaster.Files;

/// <summary>
/// Text comparison of two versions of a string.
/// </summary>
public static class Diff
{
    /// <summary>
    /// Returns the runs of unchanged, deleted and inserted text that turn the first string into the second.
    /// </summary>
    public static IEnumerable<TextDifference> FindDifferences(string? first, string? second)
    {
        var dmp = new diff_match_patch();
        var diffs = dmp.diff_main(first ?? string.Empty, second ?? string.Empty);
        dmp.diff_cleanupSemantic(diffs);
        return diffs.Select(d => new TextDifference(
            d.operation == Operation.DELETE ? TextDifferenceType.Delete : d.operation == Operation.INSERT ? TextDifferenceType.Insert : TextDifferenceType.Equal,
            d.text
        )).ToList();
    }
}
