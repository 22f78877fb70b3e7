// Replacement for the maker's SDK library: only the members this product calls.
using Privobex.Documentation;

namespace Privobex.Extensibility.PromotionRequirements;

/// <summary>A condition a build must meet before it is promoted (persisted by the product).</summary>
public abstract class PromotionRequirement
{
    protected PromotionRequirement()
    {
    }

    public abstract RichDescription GetDescription();
    public abstract Task<PromotionRequirementStatus> GetStatusAsync(PromotionContext context);

    /// <summary>"a, b, or c" (or "and" with <paramref name="conjunction"/>).</summary>
    public static string FormatFriendlyList(IEnumerable<string> items, string conjunction = "or")
    {
        var list = (items ?? []).Where(i => !string.IsNullOrEmpty(i)).ToList();
        return list.Count switch
        {
            0 => string.Empty,
            1 => list[0],
            2 => list[0] + " " + conjunction + " " + list[1],
            _ => string.Join(", ", list.Take(list.Count - 1)) + ", " + conjunction + " " + list[list.Count - 1]
        };
    }
}
