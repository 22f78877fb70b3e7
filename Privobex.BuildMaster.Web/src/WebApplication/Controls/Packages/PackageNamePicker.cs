/*
 * Provides a package-name text input whose autocomplete suggestions come from the package source
 * currently chosen in a companion PackageSourcePicker. Each suggestion request reads that picker's
 * posted value and looks up the matching source. It then searches the source's UpackFeed for the
 * typed term and returns the full names in sorted order. When no source is selected or found, it
 * suggests nothing.
 */
using System.Linq;
using System.Web;
using Privobex.BuildMaster.Packages;
using Privobex.Web.Controls;

namespace Privobex.BuildMaster.Web.WebApplication.Controls.Packages
{
    internal sealed class PackageNamePicker : SimpleInput, IMandatoryClientIdPolicyContainer
    {
        bool? IMandatoryClientIdPolicyContainer.IsIdRequired => true;

        public string PackageName
        {
            get { return this.Value; }
            set { this.Value = value; }
        }

        public PackageNamePicker(PackageSourcePicker picker)
        {
            this.GetAutoCompleteValuesWithContext = async (term, context) =>
            {
                // The picker's value is read from the form posted with the autocomplete request,
                // so suggestions follow the current selection rather than the one the page was
                // rendered with.
                int? packageSourceId = AH.ParseInt(context.Request.Form[((ISimplePostControl)picker).Key]);
                if (packageSourceId == null)
                    return Enumerable.Empty<string>();

                var source = SDK.GetPackageSources().FirstOrDefault(s => s.ResourceInfo.Id == packageSourceId);
                if (source == null)
                    return Enumerable.Empty<string>();

                // The client-disconnected token lets the feed search be cancelled if the browser
                // abandons the request.
                var packages = await new ProGetClient(source).UpackFeed.SearchPackagesAsync(term, context.Response.SafeGetClientDisconnectedToken());
                return packages.Select(p => p.FullName.ToString()).OrderBy(s => s);
            };
        }
    }
}
