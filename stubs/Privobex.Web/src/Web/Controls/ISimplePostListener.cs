// Replacement for the maker's Privobex.Web library: only the members this product calls.
namespace Privobex.Web.Controls
{
    /// <summary>A simple control told when a post has been read (with the validation results and the control that posted).</summary>
    public interface ISimplePostListener : ISimpleControl
    {
        void ProcessPost(IList<ValidationResults> validationResults, ISimplePostControl postbackTrigger);
    }
}
