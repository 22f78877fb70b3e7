namespace Privobex.BuildMaster.Extensibility.Providers.IssueTracking;

/// <summary>
/// A category of an issue tracker (a project, a component, ...), with the categories of the next
/// level below it.
/// </summary>
public class IssueTrackerCategory
{
    public IssueTrackerCategory(string categoryId, string categoryName, IssueTrackerCategory[] subcategories)
    {
        this.CategoryId = categoryId;
        this.CategoryName = categoryName;
        this.Subcategories = subcategories;
    }

    public string CategoryId { get; }
    public string CategoryName { get; }
    public IssueTrackerCategory[] Subcategories { get; }
}
