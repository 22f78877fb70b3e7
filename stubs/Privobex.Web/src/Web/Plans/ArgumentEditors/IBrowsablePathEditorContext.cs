// Replacement for the maker's Privobex.Web library: only the members this product calls.
namespace Privobex.Web.Plans.ArgumentEditors
{
    /// <summary>
    /// The context a path browser's editor gives it: the project (application) whose settings scope
    /// the browse; null when none applies.
    /// </summary>
    public interface IBrowsablePathEditorContext
    {
        int? ProjectId { get; }
    }
}
