using System;
using Privobex.Data;

namespace Privobex.BuildMaster.Data;

/// <summary>
/// Older calls of the application navigator, joined to Applications_GetApplications.
/// </summary>
public static partial class DB
{
    /// <summary>The active applications whose ids the comma list names (the user's favourites).</summary>
    public static IList<Tables.Applications_Slim> Applications_GetSpecifiedApplications(string Application_Ids_Csv)
    {
        var ids = new HashSet<int>((Application_Ids_Csv ?? string.Empty).Split([','], StringSplitOptions.RemoveEmptyEntries).Select(AH.ParseInt).Where(i => i != null).Select(i => i.Value));
        return Context.Default.Applications_SearchApplicationsAsync(null).GetAwaiter().GetResult().Where(a => ids.Contains(a.Application_Id)).ToList();
    }

    public sealed partial class Context
    {
        /// <summary>The active applications whose name holds the search term (all of them for none).</summary>
        public async Task<IList<Tables.Applications_Slim>> Applications_SearchApplicationsAsync(string searchTerm)
        {
            var applications = await this.ExecuteTableAsync<Tables.Applications_Slim>("Applications_GetApplications", ArgFactory.Applications_GetApplications(null, null)).ConfigureAwait(false);
            return applications.Where(a => string.IsNullOrEmpty(searchTerm) || a.Application_Name.IndexOf(searchTerm, StringComparison.OrdinalIgnoreCase) >= 0).ToList();
        }
    }
}
