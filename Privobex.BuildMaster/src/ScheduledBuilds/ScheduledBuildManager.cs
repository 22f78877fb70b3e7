/*
 * Creates builds for a build schedule. The two shorter overloads pass nulls to the full one. The
 * full overload stamps the schedule's last execution time and loads the application's active
 * releases. It narrows them by the schedule's workflow and its newest or oldest filter, then calls
 * Builds_CreateBuild once for each remaining release. Build variables merge the schedule's
 * variable defaults with caller-supplied values, with the caller's values winning. When no build
 * number is requested, a build importer configuration that provides custom numbers can supply one.
 */
using System;
using System.Collections.Specialized;
using System.Linq;
using System.Xml.Linq;
using Privobex.BuildMaster.Data;
using Privobex.BuildMaster.Data.StoredProcedures;
using Privobex.BuildMaster.Extensibility.BuildImporters;
using Privobex.Diagnostics;

namespace Privobex.BuildMaster.ScheduledBuilds
{
    /// <summary>
    /// Handles scheduling production and promotions.
    /// </summary>
    public static class ScheduledBuildManager
    {
        /// <summary>
        /// Executes a scheduled build.
        /// </summary>
        /// <param name="applicationId">The application id.</param>
        /// <param name="buildScheduleId">The build schedule id.</param>
        public static void ExecuteScheduledBuild(int applicationId, int buildScheduleId)
        {
            ExecuteScheduledBuild(applicationId, buildScheduleId, null);
        }
        /// <summary>
        /// Executes a scheduled build, with the given additional variables.
        /// </summary>
        /// <param name="applicationId"></param>
        /// <param name="buildScheduleId"></param>
        /// <param name="additionalVariables"></param>
        public static void ExecuteScheduledBuild(int applicationId, int buildScheduleId, NameValueCollection additionalVariables)
        {
            ExecuteScheduledBuild(applicationId, buildScheduleId, additionalVariables, null);
        }
        /// <summary>
        /// Executes a scheduled build, with the given additional variables, and optionally
        /// with a requested build number.
        /// </summary>
        /// <param name="applicationId"></param>
        /// <param name="buildScheduleId"></param>
        /// <param name="additionalVariables"></param>
        /// <param name="requestedBuildNumber"></param>
        public static void ExecuteScheduledBuild(int applicationId, int buildScheduleId, NameValueCollection additionalVariables, string requestedBuildNumber)
        {
            // Swapping null for an empty collection lets the variable merge read AllKeys without a
            // null check.
            additionalVariables = additionalVariables ?? new NameValueCollection();

            Logger.Debug("Executing Schedule (ID={0}) for App (ID={1})...", buildScheduleId, applicationId);

            // The stamp is written before any release is examined, so it is recorded even when no
            // build is created or a later step throws.
            StoredProcs.BuildSchedules_SetLastExecutionDate(buildScheduleId, DateTime.UtcNow).Execute();

            var candidateReleases = StoredProcs.Releases_GetReleasesSlim(applicationId, Data.Domains.ReleaseStatus.Active, null).Execute();

            Logger.Debug("[SchedID={0}] Found several candidate releases ({1})...", buildScheduleId, string.Join(",", candidateReleases.Select(r => r.Release_Number).ToArray()));

            var buildScheduleInfo = StoredProcs.BuildSchedules_GetBuildSchedule(buildScheduleId).Execute();
            // First throws InvalidOperationException if no schedule row comes back for the id.
            var buildSchedule = buildScheduleInfo.BuildSchedules_Extended.First();

            if (buildSchedule.Releasefilter_Workflow_Id != null)
                candidateReleases = candidateReleases.Where(r => r.Workflow_Id == buildSchedule.Releasefilter_Workflow_Id);

            // Keeps a single release: for sequences 3, 7 and 5, Newest keeps 7 and Oldest keeps 3.
            // Any other filter code keeps every candidate.
            if (buildSchedule.ReleaseFilter_ReleaseType_Code == Data.Domains.BuildScheduleReleaseTypeFilter.Newest)
                candidateReleases = candidateReleases.OrderByDescending(r => r.Release_Sequence).Take(1);
            else if (buildSchedule.ReleaseFilter_ReleaseType_Code == Data.Domains.BuildScheduleReleaseTypeFilter.Oldest)
                candidateReleases = candidateReleases.OrderBy(r => r.Release_Sequence).Take(1);

            if(!string.IsNullOrEmpty(buildSchedule.BuildImporter_Configuration))
                Logger.Debug("[SchedID={0}] Build importer configuration found...", buildScheduleId);

            foreach (var release in candidateReleases)
            {
                Logger.Debug("[SchedID={0}] Creating Build for Release {1}...", buildScheduleId, release.Release_Number);

                Builds_CreateBuild createBuild;

                // The importer's number is written back into requestedBuildNumber, so the importer
                // is asked only for the first release, and each later release reuses that same
                // number.
                if (string.IsNullOrEmpty(requestedBuildNumber) && !string.IsNullOrEmpty(buildSchedule.BuildImporter_Configuration))
                {
                    // The as cast gives null when the deserialized object does not provide custom
                    // build numbers; the requested number then stays empty and is passed on
                    // unchanged.
                    var deserializedBuildImporter = Util.Persistence.DeserializeFromPersistedObjectXml(buildSchedule.BuildImporter_Configuration) as ICustomBuildNumberProvider;
                    if (deserializedBuildImporter != null)
                    {
                        Logger.Debug("[SchedID={0}] Requesting Build Number from importer {1}...", buildScheduleId, deserializedBuildImporter.GetType().Name);
                        requestedBuildNumber = deserializedBuildImporter.BuildNumber;
                        Logger.Debug("[SchedID={0}] Using Build Number {1}...", buildScheduleId, requestedBuildNumber);
                    }
                }

                // The variables XML first lists the schedule's defaults whose names the caller did
                // not supply, then all the caller's values. For example, defaults A=1 and B=2 with
                // caller B=9 give A=1 followed by B=9. The name check uses string equality and is
                // case-sensitive, so defaults b=2 with caller B=9 give both. A caller key holding
                // several values is emitted as its comma-joined value.
                createBuild = StoredProcs.Builds_CreateBuild(
                    applicationId,
                    release.Release_Number,
                    "Y",
                    "Y",
                    null,
                    requestedBuildNumber,
                    // 2 sections to the variables:
                    new XElement("Variables",
                    // 1) The variable definition defaults which the user has specified for this build
                    // don't assign schedule variables we already have here (that would otherwise be overwritten).
                        buildScheduleInfo.BuildScheduleVariableDefinitions_Extended
                        .Where(vd => !additionalVariables.AllKeys.Contains(vd.Variable_Name))
                                .Select(
                                    vd => new XElement(
                                              "Variable",
                                              new XAttribute("Name", vd.Variable_Name),
                                              new XAttribute("Value", vd.Value_Text))),
                    // 2) The variables which are specified for this schedule specifically
                                additionalVariables.AllKeys.Select(k =>
                                    new XElement(
                                        "Variable",
                                        new XAttribute("Name", k),
                                        new XAttribute("Value", additionalVariables[k])))).ToString(),
                        null,
                        null,
                        buildSchedule.BuildImporter_Configuration,
                        null
                    );

                // Executed before Build_Number is read for the log line below.
                createBuild.Execute();

                Logger.Information("Created build #{0} for {1} ({2})", createBuild.Build_Number, release.Application_Name, release.Release_Number);
            }
        }
    }
}
