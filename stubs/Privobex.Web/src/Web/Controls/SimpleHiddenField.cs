// Replacement for the maker's Privobex.Web library: only the members this product calls.
namespace Privobex.Web.Controls
{
    /// <summary>An &lt;input type="hidden"&gt; whose value posts back.</summary>
    public class SimpleHiddenField : SimpleInput
    {
        public SimpleHiddenField()
        {
            this.InputType = "hidden";
        }
    }
}
