// Replacement for the maker's Privobex.Web library: only the members this product calls.
namespace Privobex.Web.Controls
{
    /// <summary>A check box (see <see cref="SimpleCheckBox"/>) with the label written beside it.</summary>
    public class AhCheckboxInput : SimpleCheckBox
    {
        public string LabelText
        {
            get => this.Text;
            set => this.Text = value;
        }
    }
}
