/*
 * Keeps an in-memory snapshot of every application, indexed by id and by case-insensitive name,
 * with active ones held in a separate array, and serves lookups from it. CreateApplicationLookups
 * builds the snapshot through a LazyCached instance given a two-minute span, and Invalidate
 * discards it so the next read rebuilds it. Single-application lookups that miss the snapshot
 * query the database, and a hit there invalidates the snapshot so the next read picks the new
 * application up.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Privobex.BuildMaster.Data;
using Privobex.BuildMaster.Data.Tables;
using Privobex.Data;

namespace Privobex.BuildMaster
{
    public static class ApplicationCache
    {
        /// <summary>
        /// Not changed after construction; all views are filled in one pass over the same source
        /// sequence, so they describe the same set of applications.
        /// </summary>
        private sealed class ApplicationLookups
        {
            private readonly Applications_Extended[] active;
            private readonly Dictionary<string, Applications_Extended> nameLookup = new Dictionary<string, Applications_Extended>(StringComparer.OrdinalIgnoreCase);
            private readonly SortedList<int, Applications_Extended> idLookup = new SortedList<int, Applications_Extended>();

            public ApplicationLookups(IEnumerable<Applications_Extended> allApplications)
            {
                var active = new List<Applications_Extended>();

                foreach (var app in allApplications)
                {
                    // Dictionary.Add and SortedList.Add throw on a duplicate key, so construction
                    // fails if two applications share an id or have names that differ only in
                    // case.
                    this.nameLookup.Add(app.Application_Name, app);
                    this.idLookup.Add(app.Application_Id, app);

                    if (app.Active_Indicator)
                        active.Add(app);
                }

                this.active = active.ToArray();
            }

            /// <summary>
            /// SortedList values come back ordered by id, while ActiveApplications keeps the order
            /// of the source sequence.
            /// </summary>
            public ICollection<Applications_Extended> AllApplications => this.idLookup.Values;
            public ICollection<Applications_Extended> ActiveApplications => this.active;
            public IDictionary<string, Applications_Extended> NameLookup => this.nameLookup;
            public IDictionary<int, Applications_Extended> IdLookup => this.idLookup;
        }

        private static readonly LazyCached<ApplicationLookups> lookups = new LazyCached<ApplicationLookups>(CreateApplicationLookups, TimeSpan.FromMinutes(2));

        public static void Invalidate() => lookups.Invalidate();

        /// <summary>
        /// Gets all applications.
        /// </summary>
        /// <param name="includeInactive">Whether to include inactive applications.</param>
        public static ICollection<Applications_Extended> GetApplications(bool includeInactive = false)
        {
            if (includeInactive)
                return lookups.Value.AllApplications;
            else
                return lookups.Value.ActiveApplications;
        }
        /// <summary>
        /// Gets the specified application or null in the case that it does not exist.
        /// </summary>
        /// <param name="applicationId">The application id.</param>
        public static Applications_Extended GetApplication(int applicationId)
        {
            // On a miss the application returned is the one from the database query, not from the
            // snapshot; a found application invalidates the snapshot so later calls see it in
            // every collection.
            if (lookups.Value.IdLookup.TryGetValue(applicationId, out var app))
                return app;

            var (appInner, appsInner) = DB.Applications_GetApplication(applicationId);
            app = appInner;
            if (app != null)
                ApplicationCache.Invalidate();

            return app;
        }
        /// <summary>
        /// Gets the specified application or null in the case that it does not exist.
        /// </summary>
        /// <param name="applicationName">Name of the application.</param>
        public static Applications_Extended GetApplication(string applicationName)
        {
            if (lookups.Value.NameLookup.TryGetValue(applicationName, out var app))
                return app;

            var (appInner, appsInner) = DB.Applications_GetApplication(applicationName: applicationName);
            app = appInner;
            if (app != null)
                ApplicationCache.Invalidate();

            return app;
        }

        private static ApplicationLookups CreateApplicationLookups()
        {
            // Inactive applications are loaded too, because the active filter is applied in memory
            // by ApplicationLookups.
            var applications = new DB.Context(false).Applications_GetApplications(includeInactive_Indicator: YNIndicator.Yes);
            return new ApplicationLookups(applications);
        }
    }
}
