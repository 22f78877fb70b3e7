/*
 * Serves application and application-group lookups from a cached snapshot that ApplicationLookups
 * builds by reading all applications and groups at once. Lookups by id or name fall back to the
 * database on a miss and invalidate the snapshot when the database has the application. Slug and
 * group lookups read only the snapshot. IsMemberOfGroup climbs the chain of parent groups within
 * the snapshot.
 */
using static Privobex.BuildMaster.Data.DB;
using Privobex.BuildMaster.Data;
using Privobex.Data;
using Privobex.BuildMaster.Data.Tables;

namespace Privobex.BuildMaster;

public static class ApplicationCache
{
    /// <summary>
    /// The snapshot is built lazily by the ApplicationLookups constructor with a two-minute time
    /// span; Invalidate is also called when a lookup finds an application the snapshot lacks.
    /// </summary>
    private static readonly LazyCached<ApplicationLookups> lookups = new(() => new ApplicationLookups(), TimeSpan.FromMinutes(2));

    public static void Invalidate()
    {
        lookups.Invalidate();
    }

    public static ICollection<Applications_Extended> GetApplications(bool includeInactive = false)
    {
        return includeInactive ? lookups.Value.AllApplications : lookups.Value.ActiveApplications;
    }
    public static Applications_Extended? GetApplication(ApplicationId applicationId) => GetApplication(applicationId.Id);
    public static Applications_Extended? GetApplication(int applicationId)
    {
        if (lookups.Value.IdLookup.TryGetValue(applicationId, out var application))
            return application;

        // On a miss the database is queried directly; a found application invalidates the
        // snapshot, and null is returned when the database lacks it too.
        application = DB.Applications_GetApplication(applicationId);
        if (application != null)
            lookups.Invalidate();

        return application;
    }
    public static Applications_Extended? GetApplication(string applicationName)
    {
        if (lookups.Value.NameLookup.TryGetValue(applicationName, out var application))
            return application;

        application = DB.Applications_GetApplication(Application_Name: applicationName);
        if (application != null)
            lookups.Invalidate();

        return application;
    }
    public static Applications_Extended? GetApplicationBySlug(string applicationSlug)
    {
        // There is no database fallback here, so a slug missing from the snapshot returns null.
        if (lookups.Value.SlugLookup.TryGetValue(applicationSlug, out var application))
            return application;

        return null;
    }

    public static ICollection<ApplicationGroups> GetGroups() => lookups.Value.GroupLookup.Values;
    public static ApplicationGroups? GetGroup(int groupId)
    {
        if (!lookups.Value.GroupLookup.TryGetValue(groupId, out var applicationGroup))
            return null;

        return applicationGroup;
    }

    /// <summary>
    /// Walks from the application's own group up through its parents and returns true at the first
    /// group that matches groupId. A null application, an application without a group, or a chain
    /// that ends or runs past 100 steps gives false, so a cycle among parents cannot loop forever.
    /// </summary>
    public static bool IsMemberOfGroup(Applications_Extended? application, int groupId)
    {
        if (application?.ApplicationGroup_Id is not int applicationGroupId)
            return false;

        var applicationGroup = lookups.Value.GroupLookup[applicationGroupId];
        for (int i = 0; i < 100; i++)
        {
            if (applicationGroup.ApplicationGroup_Id == groupId)
                return true;

            if (applicationGroup.Parent_ApplicationGroup_Id is not int parentGroupId)
                return false;

            applicationGroup = lookups.Value.GroupLookup[parentGroupId];
        }


        return false;
    }


    private sealed class ApplicationLookups
    {
        private readonly Dictionary<string, Applications_Extended> slugLookup = new(StringComparer.OrdinalIgnoreCase);
        private readonly Dictionary<string, Applications_Extended> nameLookup = new(StringComparer.OrdinalIgnoreCase);
        private readonly SortedList<int, Applications_Extended> idLookup = [];

        public ApplicationLookups()
        {
            var applications = Context.Default.Applications_GetApplications(null, YNIndicator.Yes);

            GroupLookup = Context.Default.ApplicationGroups_GetApplicationGroups().ToSortedList(g => g.ApplicationGroup_Id);

            var list = new List<Applications_Extended>();

            foreach (var app in applications)
            {
                // Applications with no slug are left out, and a repeated slug keeps the last
                // application. A repeated name (ignoring case) or a repeated id makes Add throw,
                // so the snapshot fails to build.
                if (!string.IsNullOrEmpty(app.ApplicationConfiguration.Slug))
                    this.slugLookup[app.ApplicationConfiguration.Slug] = app;

                this.nameLookup.Add(app.Application_Name, app);
                this.idLookup.Add(app.Application_Id, app);

                // AllApplications holds every loaded application ordered by id; only those marked
                // active go into ActiveApplications.
                if (app.Active_Indicator == YNIndicator.Yes)
                    list.Add(app);
            }

            this.ActiveApplications = list.ToArray();
        }

        public ICollection<Applications_Extended> AllApplications => this.idLookup.Values;
        public Applications_Extended[] ActiveApplications { get; }
        public Dictionary<string, Applications_Extended> NameLookup => this.nameLookup;
        public SortedList<int, Applications_Extended> IdLookup => this.idLookup;
        public Dictionary<string, Applications_Extended> SlugLookup => this.slugLookup;
        public SortedList<int, ApplicationGroups> GroupLookup { get; }
    }
}
