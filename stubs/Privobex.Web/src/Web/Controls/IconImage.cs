// Replacement for the maker's Privobex.Web library: only the members this product calls.
using Privobex.Icons;

namespace Privobex.Web.Controls
{
    /// <summary>URLs of the icon images (served under /resources/icons/).</summary>
    public static class IconImage
    {
        public static string GetIconImageUrl(Icon icon, IconDimensions dimensions)
        {
            if (icon == null)
                throw new ArgumentNullException(nameof(icon));
            return "/resources/icons/" + icon.GetRelativePath(dimensions);
        }
    }
}
