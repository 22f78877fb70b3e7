namespace Privobex.BuildMaster.Extensibility.Providers.IssueTracking;

/// <summary>
/// An issue tracking provider whose issues can be limited to categories (the application's
/// selected category ids).
/// </summary>
public interface ICategoryFilterable
{
    string[] CategoryIdFilter { get; set; }

    /// <summary>The names of the category levels, outermost first (one drop-down list each).</summary>
    string[] CategoryTypeNames { get; }

    /// <summary>The outermost categories, each with its subcategories.</summary>
    IssueTrackerCategory[] GetCategories();
}
