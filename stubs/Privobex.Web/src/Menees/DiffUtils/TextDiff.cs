// Replacement for the Menees.DiffUtils library the maker's web pages use: only the members this product calls.
using DiffPlex;

namespace Menees.DiffUtils;

/// <summary>Compares two sequences of lines; the diff itself is DiffPlex's.</summary>
public sealed class TextDiff
{
    private readonly bool ignoreCase;
    private readonly bool ignoreWhiteSpace;

    public TextDiff(HashType hashType, bool ignoreCase, bool ignoreWhiteSpace)
    {
        this.ignoreCase = ignoreCase;
        this.ignoreWhiteSpace = ignoreWhiteSpace;
    }

    /// <summary>
    /// Returns the edits that turn <paramref name="a"/> into <paramref name="b"/>, in order. A block where lines are
    /// both deleted and inserted becomes a change of the lines they have in common, then the deletion or insertion
    /// of the rest.
    /// </summary>
    public IList<Edit> Execute(IList<string> a, IList<string> b)
    {
        var oldText = string.Join("\n", a);
        var newText = string.Join("\n", b);
        var result = Differ.Instance.CreateDiffs(oldText, newText, this.ignoreWhiteSpace, this.ignoreCase, new LinesChunker(oldText, a, b));

        var edits = new List<Edit>();
        foreach (var block in result.DiffBlocks)
        {
            int common = Math.Min(block.DeleteCountA, block.InsertCountB);
            if (common > 0)
                edits.Add(new Edit(EditType.Change, block.DeleteStartA, block.InsertStartB, common));
            if (block.DeleteCountA > common)
                edits.Add(new Edit(EditType.Delete, block.DeleteStartA + common, block.InsertStartB + common, block.DeleteCountA - common));
            if (block.InsertCountB > common)
                edits.Add(new Edit(EditType.Insert, block.DeleteStartA + common, block.InsertStartB + common, block.InsertCountB - common));
        }

        return edits;
    }

    /// <summary>Hands DiffPlex the lines as given, so that no line is split again.</summary>
    private sealed class LinesChunker(string oldText, IList<string> a, IList<string> b) : IChunker
    {
        public IReadOnlyList<string> Chunk(string text) => (ReferenceEquals(text, oldText) ? a : b).ToArray();
    }
}
