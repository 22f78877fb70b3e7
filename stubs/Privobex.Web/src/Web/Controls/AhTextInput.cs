// Replacement for the maker's Privobex.Web library: only the members this product calls.
namespace Privobex.Web.Controls
{
    /// <summary>A text &lt;input&gt; (see <see cref="SimpleInput"/>) with a placeholder shown while it is empty.</summary>
    public class AhTextInput : SimpleInput
    {
        public string Placeholder
        {
            get => this.DefaultText;
            set => this.DefaultText = value;
        }
    }
}
