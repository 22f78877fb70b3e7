// Replacement for the maker's Privobex.Web library: only the members this product calls.
using Privobex.Web.Controls.SimpleHtml;

namespace Privobex.Web.Controls.Layout
{
    /// <summary>The heading of a <see cref="TitledContainer"/>: its title (&lt;h2&gt;) and controls beside it.</summary>
    public class TitledContainerHeading : Div
    {
        public TitledContainerHeading(object title, params object[] content)
            : base(new H2(title), content)
        {
            this.Classes.Add("titled-container-heading");
        }
    }
}
