// Replacement for the maker's Privobex.Web library: only the members this product calls.
namespace Privobex.Web.Controls
{
    /// <summary>The older pages' code box: a <see cref="SimpleCodeEditor"/> under the name they use.</summary>
    public class CodeTextBox : SimpleCodeEditor
    {
    }
}
