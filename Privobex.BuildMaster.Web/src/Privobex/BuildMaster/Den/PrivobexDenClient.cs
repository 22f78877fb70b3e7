using System;
using System.Collections.ObjectModel;
using System.Threading.Tasks;

namespace Privobex.BuildMaster.Den
{
    /// <summary>Stand-in for the client of the extension gallery at the configured feed URL (Extensions.UpdateFeedUrl): it asks nothing.</summary>
    internal sealed class PrivobexDenClient
    {
        public PrivobexDenClient(string url)
        {
            if (string.IsNullOrEmpty(url))
                throw new ArgumentNullException(nameof(url));

            // A bare host is taken as http; a trailing slash is trimmed so paths can be appended.
            if (!url.StartsWith("http://", StringComparison.OrdinalIgnoreCase) && !url.StartsWith("https://", StringComparison.OrdinalIgnoreCase))
                url = "http://" + url;

            this.Url = url.TrimEnd('/');
        }

        public string Url { get; }

        /// <summary>
        /// The latest version of each extension the gallery lists: none. The gallery is the maker's service, which is
        /// not asked, so it offers no extensions.
        /// </summary>
        /// <param name="includePrerelease">Whether versions marked prerelease are listed too.</param>
        public Task<ReadOnlyCollection<PrivobexDenExtension>> GetExtensionsAsync(bool includePrerelease)
            => Task.FromResult(Array.AsReadOnly(new PrivobexDenExtension[0]));

        /// <summary>Refused: the gallery is not asked, so no package is downloaded from it.</summary>
        public Task DownloadFileAsync(PrivobexDenExtension extension, string targetDirectory)
            => throw new InvalidOperationException("The extension gallery (" + this.Url + ") is not asked: it offers no extensions.");
    }
}
