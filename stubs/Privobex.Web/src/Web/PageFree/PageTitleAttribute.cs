// Replacement for the maker's Privobex.Web library: only the members this product calls.
namespace Privobex.Web.PageFree
{
    /// <summary>The title of a page.</summary>
    [AttributeUsage(AttributeTargets.Class, AllowMultiple = false, Inherited = true)]
    public sealed class PageTitleAttribute : Attribute
    {
        public PageTitleAttribute(string title) => this.Title = title;

        public string Title { get; }
    }
}
