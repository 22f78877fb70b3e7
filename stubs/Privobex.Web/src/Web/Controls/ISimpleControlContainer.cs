// Replacement for the maker's Privobex.Web library: only the members this product calls.
namespace Privobex.Web.Controls
{
    public interface ISimpleControlContainer : ISimpleControl
    {
        IEnumerable<ISimpleControl> GetChildControls();
    }
}
