/*
 * Provides a drop-down of the configured package sources, where each item's value is the source id
 * as text. A leading "Select..." entry with an empty value comes first. Sources named "Templates"
 * (in any case) are left out unless built-in sources are requested.
 */
using System.Linq;
using Privobex.Web.Controls;

namespace Privobex.BuildMaster.Web.WebApplication.Controls.Packages
{
    public class PackageSourcePicker : SelectList
    {
        public PackageSourcePicker(int? packageSourceId = null, bool includeBuiltIn = false)
        {
            this.PackageSourceId = packageSourceId;
            this.IncludeBuiltInSources = includeBuiltIn;

            this.Items.Add(new SelectListItem("Select...", ""));
            this.Items.AddRange(
                from s in SDK.GetPackageSources()
                where this.IncludeBuiltInSources || !s.ResourceInfo.Name.Equals("Templates", System.StringComparison.OrdinalIgnoreCase)
                select new SelectListItem(s.ResourceInfo.QualifiedName, s.ResourceInfo.Id.ToString())
            );
        }

        public int? PackageSourceId
        {
            get { return AH.ParseInt(this.SelectedValue); }
            // Null is stored as an empty string, which is the value of the leading "Select..."
            // entry.
            set { this.SelectedValue = value == null ? string.Empty : value.ToString(); }
        }
        public bool IncludeBuiltInSources { get; set; }
    }
}
