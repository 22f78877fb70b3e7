// Replacement for the maker's Privobex.Web library: only the members this product calls.
using System.Web.UI.WebControls;

namespace Privobex.Web.Controls
{
    /// <summary>A <see cref="ValidatingTextBox"/> whose text is hidden as it is typed (&lt;input type="password"&gt;).</summary>
    public class PasswordTextBox : ValidatingTextBox
    {
        public PasswordTextBox() => this.TextMode = TextBoxMode.Password;
    }
}
