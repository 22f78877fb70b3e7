namespace Privobex.BuildMaster.Extensibility.Providers.IssueTracking;

/// <summary>
/// An issue tracking provider whose issues can be limited to categories (the application's
/// selected category ids).
/// </summary>
public interface ICategoryFilterable
{
    string[] CategoryIdFilter { get; set; }
}
