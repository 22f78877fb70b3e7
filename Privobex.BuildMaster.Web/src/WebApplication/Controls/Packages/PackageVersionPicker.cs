/*
 * Provides a text input for a package version whose autocomplete lists versions from a package
 * source. On each lookup it reads the source id and package name posted by the sibling source and
 * name pickers, finds that source and asks its feed for up to 100 non-prerelease versions. The
 * versions come back sorted from highest to lowest and filtered to those starting with the typed
 * term, ignoring case. An empty field shows "latest".
 */
using System;
using System.Linq;
using System.Web;
using Privobex.BuildMaster.Packages;
using static Privobex.SDK;
using Privobex.UPack;
using Privobex.Web.Controls;

namespace Privobex.BuildMaster.Web.WebApplication.Controls.Packages
{
    internal sealed class PackageVersionPicker : SimpleInput, IMandatoryClientIdPolicyContainer
    {
        bool? IMandatoryClientIdPolicyContainer.IsIdRequired => true;

        public string PackageVersion
        {
            get => this.Value;
            set => this.Value = value;
        }

        public PackageVersionPicker(PackageSourcePicker sourcePicker, PackageNamePicker namePicker)
        {
            this.DefaultText = "latest";
            this.GetAutoCompleteValuesWithContext = async (term, context) =>
            {
                // Keys of the sibling pickers locate their posted values; a missing or unparsable
                // id, a blank name or an unknown source yields an empty list.
                int? id = AH.ParseInt(context.Request.Form[((ISimplePostControl)sourcePicker).Key]);
                string name = context.Request.Form[((ISimplePostControl)namePicker).Key];

                if (id == null || string.IsNullOrWhiteSpace(name))
                    return Enumerable.Empty<string>();

                var source = SDK.GetPackageSources().FirstOrDefault(s => s.ResourceInfo.Id == id.Value);
                if(source == null)
                    return Enumerable.Empty<string>();

                var client = new ProGetClient(source);

                // The request is cancelled when the client disconnects, and only 100 versions are
                // fetched, so the prefix filter below sees just those.
                var versions = await client.UpackFeed.ListPackageVersionsAsync(UniversalPackageId.Parse(name), includePrerelease: false, top: 100, cancellationToken: context.Response.SafeGetClientDisconnectedToken());
                // Sorted by the version value itself rather than its text, and an empty term keeps
                // every fetched version.
                return from v in versions
                       orderby v.Version descending
                       select new { v, text = v.Version.ToString() } into a
                       where string.IsNullOrEmpty(term) || a.text.StartsWith(term, StringComparison.OrdinalIgnoreCase)
                       select a.text;
            };
        }
    }
}
