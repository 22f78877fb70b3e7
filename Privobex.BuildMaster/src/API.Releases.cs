/*
 * Creates and edits an application's releases inside database transactions, and works out release
 * numbers and target dates that are not given. CreateRelease takes the next number from the
 * highest-sequence release through GetNextReleaseNumber. It then uses CompareReleaseNumbers to
 * place the new release after the newest one it does not precede. Finally it writes variables and
 * dates, where the dates are either supplied or projected from the pipeline's iteration length.
 * UpdateRelease and UpdateReleaseDeployables each open their own context and transaction, and they
 * reject unknown release numbers before writing anything.
 */
#nullable enable
using System.Text.RegularExpressions;
using static Privobex.BuildMaster.Data.DB;
using Privobex.BuildMaster.Data.Tables;
using Privobex.BuildMaster.Pipelines;
using static Privobex.BuildMaster.Util.Variables;
using Privobex.Data;

namespace Privobex.BuildMaster;

public static partial class API
{
    public static class Releases
    {
        /// <summary>
        /// Captures the last run of digits that is followed only by non-digit, non-dot characters
        /// up to the end, such as "3" in "1.2.3" or in "1.2.3-beta".
        /// </summary>
        private static readonly LazyRegex ReleaseNumberRegex = new("(?<1>[0-9]+)[^0-9\\.]*$", RegexOptions.ExplicitCapture | RegexOptions.Compiled);
        /// <summary>
        /// Splits one dot-separated segment into its leading digits (group 1) and the rest (group
        /// 2); a segment that does not start with a digit fails to match.
        /// </summary>
        private static readonly LazyRegex ReleaseNumberPartRegex = new("^(?<1>[0-9]+)(?<2>.*)$", RegexOptions.ExplicitCapture | RegexOptions.Compiled);

        /// <summary>
        /// Increments the last numeric part and keeps everything up to the last dot, dropping any
        /// text after the digits: "1.2.3" gives "1.2.4", "1.2.3-beta" gives "1.2.4", and "5" gives
        /// "6". It returns null when there is no qualifying digit run, as with "abc".
        /// </summary>
        public static string? GetNextReleaseNumber(string? lastReleaseNumber, string? releaseNumberScheme)
        {
            if (string.IsNullOrEmpty(lastReleaseNumber))
            {
                // With no earlier release, the first number follows the application's scheme; any
                // other scheme, or a null one, gives "0".
                return releaseNumberScheme switch
                {
                    "MajorMinor" => "0.0",
                    "MajorMinorRevision" => "0.0.0",
                    _ => "0"
                };
            }

            var match = ReleaseNumberRegex.Match(lastReleaseNumber);
            if(match.Success)
            {
                var iLastDot = lastReleaseNumber.LastIndexOf('.');
                var num = int.Parse(match.Groups[1].Value);

                return iLastDot < 0
                    ? (num + 1).ToString()
                    : lastReleaseNumber[..(iLastDot + 1)] + (num + 1);
            }
            else
            {
                return null;
            }
        }
        /// <summary>
        /// Adds a release and returns its number, generating the number when none is given. When db
        /// is null, the method owns a new context and transaction, commits it on success and
        /// disposes it even on failure. A context passed in by the caller is neither committed nor
        /// disposed, so the caller controls that transaction.
        /// </summary>
        public static string CreateRelease(
            int applicationId,
            string? pipelineName,
            string? releaseNumber = null,
            string? releaseName = null,
            IDictionary<string, string?>? releaseVariables = null,
            IDictionary<string, (DateTime? Start, DateTime? End)>? releaseDates = null,
            Context? db = null)
        {
            bool commitTransaction = false;
            try
            {
                if (db == null)
                {
                    db = new Context();
                    db.BeginTransaction();
                    commitTransaction = true;
                }


                var app = ApplicationCache.GetApplication(applicationId);

                // The list is sorted by sequence, highest first, so releases[0] and FirstOrDefault
                // give the latest release; it is read before the new release is written.
                var releases = db.Releases_GetReleasesSlim(applicationId, null)
                    .OrderByDescending(r => r.Release_Sequence)
                    .ToList();

                if (!string.IsNullOrWhiteSpace(releaseNumber) && releases.Any(r => string.Equals(r.Release_Number, releaseNumber, StringComparison.OrdinalIgnoreCase)))
                    throw new ArgumentException($"There is already a \"{releaseNumber}\" release.");

                if (string.IsNullOrWhiteSpace(releaseNumber))
                {
                    // The next number comes from the release with the highest sequence, not the
                    // numerically highest number; with no releases, the scheme's starting number
                    // is used.
                    releaseNumber = GetNextReleaseNumber(
                        releases.Select(r => r.Release_Number).FirstOrDefault(),
                        app.ReleaseNumber_Scheme_Name
                    );
                }
                // Reached when GetNextReleaseNumber returned null because the latest number had no
                // trailing digit run.
                if (string.IsNullOrWhiteSpace(releaseNumber))
                {
                    throw new InvalidOperationException("Cannot automatically determine next release number.");
                }

                // Finds the highest-sequence release whose number the new one equals or exceeds.
                // Example: sequences 3, 2 and 1 hold "2.0", "1.5" and "1.0"; for "1.6" the first
                // match is "1.5" at sequence 2.
                var priorRelease = releases.FirstOrDefault(r => CompareReleaseNumbers(releaseNumber, r.Release_Number) >= 0);

                db.Releases_CreateOrUpdateRelease(applicationId, releaseNumber, pipelineName, releaseName?.Trim().NullIfEmpty());

                // The new release is moved to directly after that release (sequence 3 in the
                // example) only when it is not the latest one. An empty list leaves priorRelease
                // null, so releases[0] is never read.
                if (priorRelease != null && priorRelease != releases[0])
                {
                    db.Releases_ResequenceRelease(applicationId, releaseNumber, priorRelease.Release_Sequence + 1);
                }

                if (releaseVariables != null)
                {
                    // Re-reads the release to get the Release_Id of the row just written.
                    var releaseTable = db.Releases_GetReleaseSlim(applicationId, releaseNumber);

                    foreach (var var in releaseVariables)
                    {
                        // Each key and value is parsed into a name, a type code and a value, and
                        // stored as non-sensitive with variable evaluation off.
                        var parseResult = Util.Variables.ExtractVariableData(var.Key, var.Value);
                        db.Variables_CreateOrUpdateReleaseVariable(
                            releaseTable.Release_Id, 
                            parseResult.Name.Name, 
                            parseResult.VariableTypeCode, 
                            (VarBinaryInput?)parseResult.Value, 
                            Sensitive_Indicator: false, 
                            EvaluateVariables_Indicator: false
                            );
                    }
                }

                if (releaseDates is not null)
                {
                    var releaseTable = db.Releases_GetReleaseSlim(applicationId, releaseNumber);

                    foreach (var date in releaseDates)
                    {
                        // Entries without a start date are skipped; a missing end date defaults to
                        // the start, which gives a single-day range.
                        if (date.Value.Start != null)
                        {
                            db.Releases_CreateOrUpdateReleaseTargetDate(
                                releaseTable.Release_Id,
                                date.Key,
                                date.Value.Start,
                                date.Value.End ?? date.Value.Start);
                        }
                    }
                }
                else
                {
                    // With no explicit dates, the new Target is the latest earlier release's
                    // Target_Date plus the pipeline's ReleaseIterationDays. Nothing is written if
                    // the pipeline has no iteration length, there was no earlier release, or that
                    // release had no Target_Date.
                    if (!string.IsNullOrWhiteSpace(pipelineName))
                    {
                        var latestRelease = releases.FirstOrDefault();
                        var loadResults = Pipeline.LoadFromRaft(applicationId, pipelineName);

                        if (loadResults.Pipeline?.ReleaseIterationDays is not null && latestRelease is not null)
                        {
                            if(latestRelease.Target_Date is DateTime targetDate)
                            {
                                var newTarget = targetDate.AddDays(loadResults.Pipeline.ReleaseIterationDays.Value);
                                var releaseTable = db.Releases_GetReleaseSlim(applicationId, releaseNumber);

                                db.Releases_CreateOrUpdateReleaseTargetDate(
                                    releaseTable.Release_Id,
                                    "Target",
                                    newTarget, newTarget);

                                // Other prompts are offset from the new target's calendar day,
                                // with the time dropped. Example: 14 iteration days from day D
                                // gives a target of D+14; a prompt with DefaultStartDays -3 and
                                // DefaultDuration 2 then spans D+11 to D+13. A duration of 1 or
                                // less makes the end equal the start.
                                foreach (var prompt in loadResults.Pipeline.ReleaseDatePrompts!)
                                {
                                    if (!prompt.Name.Equals("Target", StringComparison.OrdinalIgnoreCase)
                                        && prompt.DefaultStartDays is not null)
                                    {
                                        var startDate = toDateOnly(newTarget)!.Value.AddDays(prompt.DefaultStartDays.Value);
                                        var endDate = prompt.DefaultDuration is not null && prompt.DefaultDuration > 1
                                            ? startDate.AddDays(prompt.DefaultDuration.Value)
                                            : startDate;

                                        db.Releases_CreateOrUpdateReleaseTargetDate(
                                            releaseTable.Release_Id,
                                            prompt.Name,
                                            startDate.ToDateTime(TimeOnly.MinValue),
                                            endDate.ToDateTime(TimeOnly.MinValue));
                                    }
                                }
                            }
                        }
                    }
                }

                // An exception before this point skips the commit.
                if (commitTransaction)
                    db.CommitTransaction();

                return releaseNumber;
            }
            finally
            {
                if (commitTransaction)
                    db?.Dispose();
            }

            static DateOnly? toDateOnly(DateTime? dateTime) => dateTime == null ? null : DateOnly.FromDateTime(dateTime.Value);
        }

        /// <summary>
        /// Changes an existing release's pipeline and name, and sets its "Target" date when one is
        /// given; an empty name leaves the release number as its name.
        /// </summary>
        public static void UpdateRelease(int applicationId, string releaseNumber, string? pipelineName, string? releaseName, DateTime? targetDate)
        {
            using var db = new Context();
            db.BeginTransaction();
            var release = db.Releases_GetReleaseSlim(applicationId, releaseNumber) ?? throw new ArgumentException($"There is no \"{releaseNumber}\" release.");
            db.Releases_CreateOrUpdateRelease(applicationId, releaseNumber, pipelineName, releaseName?.Trim().NullIfEmpty());
            if (targetDate != null)
                db.Releases_CreateOrUpdateReleaseTargetDate(release.Release_Id, "Target", targetDate, targetDate);
            db.CommitTransaction();
        }

        /// <summary>
        /// Replaces the deployables of an existing release with the given ones.
        /// </summary>
        public static void UpdateReleaseDeployables(int applicationId, string releaseNumber, IEnumerable<ReleaseDeployable> deployables)
        {
            using var db = new Context();
            db.BeginTransaction();
            var release = db.Releases_GetReleaseSlim(applicationId, releaseNumber) ?? throw new ArgumentException($"There is no \"{releaseNumber}\" release.");
            db.Releases_DeleteReleaseDeployables(release.Release_Id);
            // A null sequence is treated as empty, so the call then only clears the existing
            // deployables.
            foreach (var d in deployables ?? [])
                db.Releases_AddReleaseDeployable(release.Release_Id, d.DeployableId, d.ReferencedApplicationId, d.ReferencedReleaseNumber);
            db.CommitTransaction();
        }

        /// <summary>
        /// Orders release numbers segment by segment on dots, comparing leading digits as numbers
        /// and the remaining text case-insensitively. For example, "1.10" is greater than "1.9"
        /// because 10 &gt; 9, and "2a" is less than "2b" because the numbers tie. When all shared
        /// segments match, the number with more segments is larger, so "1.2" is less than "1.2.1".
        /// </summary>
        private static int CompareReleaseNumbers(string r1, string r2)
        {
            if (string.Equals(r1 ?? string.Empty, r2 ?? string.Empty, StringComparison.OrdinalIgnoreCase))
                return 0;

            var v1 = r1.Split('.');
            var v2 = r2.Split('.');

            for (int i = 0, commonLength = Math.Min(v1.Length, v2.Length); i < commonLength; i++)
            {
                if (!string.Equals(v1[i], v2[i], StringComparison.OrdinalIgnoreCase))
                {
                    var match1 = ReleaseNumberPartRegex.Match(v1[i]);
                    var match2 = ReleaseNumberPartRegex.Match(v2[i]);

                    if (match1.Success && match2.Success)
                    {
                        var value1 = long.Parse(match1.Groups[1].Value);
                        var value2 = long.Parse(match2.Groups[1].Value);

                        if (value1 != value2)
                            return value1.CompareTo(value2);

                        return string.Compare(match1.Groups[2].Value, match2.Groups[2].Value, StringComparison.OrdinalIgnoreCase);
                    }
                    else
                    {
                        // If either differing segment lacks leading digits, the two whole segments
                        // are compared as text.
                        return string.Compare(v1[i], v2[i], StringComparison.OrdinalIgnoreCase);
                    }
                }
            }

            return v1.Length.CompareTo(v2.Length);
        }
    }
}
