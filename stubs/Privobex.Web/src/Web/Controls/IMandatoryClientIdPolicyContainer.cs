// Replacement for the maker's Privobex.Web library: only the members this product calls.
namespace Privobex.Web.Controls
{
    /// <summary>A simple control whose element id scripts may need.</summary>
    public interface IMandatoryClientIdPolicyContainer
    {
        string ID { get; set; }
        bool? IsIdRequired { get; }
    }
}
