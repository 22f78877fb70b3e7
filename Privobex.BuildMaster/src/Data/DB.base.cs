using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

namespace Privobex.BuildMaster.Data
{
    // The slim rows the CI badge handler reads.
    public static partial class DB
    {
        public sealed partial class Context
        {
            /// <summary>The slim rows of the application's builds (of the release, when one is named), read through <see cref="Builds_GetBuildsAsync"/>.</summary>
            public async Task<IList<Tables.Builds_Slim>> Builds_GetBuildsSlimAsync(int? applicationId, string releaseNumber)
                => (await this.Builds_GetBuildsAsync(applicationId, releaseNumber, null, null).ConfigureAwait(false)).Select(ToSlim).ToList();
        }
    }
}
