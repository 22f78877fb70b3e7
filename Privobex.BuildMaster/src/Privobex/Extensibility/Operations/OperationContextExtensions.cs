using System;
using System.Linq;
using Privobex.BuildMaster;
using Privobex.BuildMaster.Data;

namespace Privobex.Extensibility.Operations
{
    /// <summary>
    /// Extension methods that look up deployables of the release an operation runs in, opening a
    /// fresh DB context for each call.
    /// </summary>
    public static class OperationContextExtensions
    {
        /// <summary>
        /// Retrieves the <see cref="DeployableInfo"/> object for the specified deployable name, or null if it doesn't exist.
        /// </summary>
        /// <exception cref="System.ArgumentNullException">If <paramref name="context"/> is null.</exception>
        /// <returns><see cref="DeployableInfo"/> object for the specified deployable name, or null if it doesn't exist.</returns>
        public static DeployableInfo GetDeployable(this IOperationExecutionContext context , string name)
        {
            if (context == null)
                throw new ArgumentNullException(nameof(context));
            // Contexts that don't carry release data have no deployables, so this returns null
            // rather than throwing.
            if (context is not IBuildMasterContext bmContext)
                return null;

            using (var db = new DB.Context())
            {
                // A missing release yields null instead of an empty deployable query.
                if (db.Releases_GetReleaseById(bmContext.ReleaseId) == null)
                    return null;

                // Matches on the display form from DeployableInfo.ToString, case-insensitively, so
                // imported deployables must be named "App::Name". The first match wins when names
                // repeat.
                return db.Releases_GetReleaseDeployables(null, bmContext.ReleaseId)
                    .ToList()
                    .Select(d => new { Deployable = d, Info = new DeployableInfo(d) })
                    .Where(a => a.Info.ToString().Equals(name, StringComparison.OrdinalIgnoreCase))
                    .Select(a => a.Info)
                    .FirstOrDefault();
            }
        }
        /// <summary>
        /// Retrieves the <see cref="DeployableInfo"/> object for the current deployable, or null if there is no current deployable.
        /// </summary>
        /// <exception cref="System.ArgumentNullException">If <paramref name="context"/> is null.</exception>
        /// <returns><see cref="DeployableInfo"/> object for the current deployable, or null if there is no current deployable.</returns>
        public static DeployableInfo GetDeployable(this IOperationExecutionContext context)
        {
            if (context == null)
                throw new ArgumentNullException(nameof(context));
            if (context is not IBuildMasterContext bmContext)
                return null;

            // No current deployable means nothing to match, so the database is never opened.
            if (bmContext.DeployableId == null)
                return null;

            using (var db = new DB.Context())
            {
                if (db.Releases_GetReleaseById(bmContext.ReleaseId) == null)
                    return null;

                // Matches by id, so an imported deployable is found here without its "App::"
                // prefix.
                return db.Releases_GetReleaseDeployables(null, bmContext.ReleaseId)
                    .ToList()
                    .Select(d => new { Deployable = d, Info = new DeployableInfo(d) })
                    .Where(a => a.Info.DeployableId == bmContext.DeployableId)
                    .Select(a => a.Info)
                    .FirstOrDefault();
            }
        }
    }
}
