// Replacement for the maker's Privobex.Web library: only the members this product calls.
namespace Privobex.Web.Controls.ButtonLinks
{
    /// <summary>A link shown as a button that opens its URL in a new browser window.</summary>
    public class PopupButtonLink : ButtonLink
    {
        protected override void Initialize()
        {
            base.Initialize();
            this.Attributes["target"] = "_blank";
        }
    }
}
