/*
 * Suggests package names for an editor by gathering the packages of an application's active
 * builds. Names are merged into one case-insensitive sorted set before any are yielded.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Threading;
using Privobex.BuildMaster.Data.Tables;
using Privobex.Extensibility;
using Privobex.Extensibility.SecureResources;
using Privobex.Web;
using static Privobex.BuildMaster.Data.DB;

namespace Privobex.BuildMaster.Extensibility;

internal sealed class PackageNameSuggestionProvider : ISuggestionProvider
{
    public async IAsyncEnumerable<string> GetSuggestionsAsync(IComponentConfiguration config, [EnumeratorCancellation] CancellationToken cancellationToken)
    {
        // Only an editor context that resolves resources carries an application id. Without one,
        // no suggestions are produced.
        int? applicationId = (config.EditorContext as IResourceResolutionContext)?.ApplicationId;
        if (!applicationId.HasValue)
        {
            yield break;
        }
        using Context context = new Context();
        // Names that differ only in case count as one, keeping the first casing seen. They come
        // out alphabetically.
        SortedSet<string> packageNames = new SortedSet<string>(StringComparer.OrdinalIgnoreCase);
        foreach (Builds_Extended build in await context.Builds_GetBuildsAsync((int?)applicationId, null, "Active", 5).ConfigureAwait(continueOnCapturedContext: false))
        {
            // Packages are fetched one build at a time, in sequence.
            IList<Packages_Extended> packages = await context.Packages_GetPackagesAsync(build.Build_Id, null, null).ConfigureAwait(continueOnCapturedContext: false);
            packageNames.UnionWith(packages.Select((Packages_Extended p) => p.Package_Name));
        }

        // Nothing is yielded until every build's packages have been read.
        foreach (string item in packageNames)
        {
            yield return item;
        }
    }
}
