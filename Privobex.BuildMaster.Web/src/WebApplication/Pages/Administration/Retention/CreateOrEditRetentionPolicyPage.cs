/*
 * Shows a modal form for creating or editing a retention policy and saves what the user posts
 * back. When a policy id is supplied, the existing record is loaded. Its stored purge window is a
 * UTC start minute plus a duration, and it is turned into local short-time strings for display.
 * The client component also receives lookup lists, the SavePolicy URL and a time-picker pattern
 * built from the current culture. On save, the posted form is parsed, the local window times are
 * converted back to UTC minutes, the values are validated, and only then is the database call
 * made.
 */
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Globalization;
using System.Linq;
using System.Text.RegularExpressions;
using System.Web;
using Privobex.BuildMaster.Data;
using static Privobex.BuildMaster.Data.Domains;
using Privobex.BuildMaster.Data.Tables;
using Privobex.BuildMaster.Pipelines;
using Privobex.BuildMaster.RetentionPolicies;
using Privobex.BuildMaster.Web.Controls;
using Privobex.BuildMaster.Web.WebApplication.Controls;
using Privobex.BuildMaster.Web.WebApplication.Pages.Executions;
using Privobex.Data;
using Privobex.Security;
using Privobex.Web;
using Privobex.Web.Controls;
using Privobex.Web.Controls.Layout;
using Privobex.Web.Controls.SimpleHtml;
using Privobex.Web.Handlers;
using Privobex.Web.HttpArgs;
using Privobex.Web.PageFree;

namespace Privobex.BuildMaster.Web.WebApplication.Pages.Administration.Retention
{
    [ModalPage(Height = 625)]
    [CanonicalUrl("/administration/retention/edit")]
    [PageTitle("Create Retention Policy")]
    [SecuredTaskRequired(BuildMasterSecuredTask.ManageSystem)]
    internal sealed class CreateOrEditRetentionPolicyPage : BuildMasterSimplePage
    {
        [QueryStringArgument(IsOptional = true)]
        public int? RetentionPolicyId { get; set; }

        /// <summary>
        /// With no id the URL opens an empty create form; with an id it opens that policy for
        /// editing.
        /// </summary>
        public static string BuildUrl(int? retentionPolicyId = null)
        {
            return HttpArgumentProvider.BuildUrl<CreateOrEditRetentionPolicyPage>(Arg(nameof(RetentionPolicyId), retentionPolicyId));
        }

        /// <summary>
        /// Adds the jQuery time picker script that reads the pattern passed in TimePickerFormat,
        /// then the base page's resources.
        /// </summary>
        protected override void IncludePageClientResources()
        {
            IncludeClientResource(Privobex.Web.ClientResources.PrivobexLibCR.jquery_timepicker);
            base.IncludePageClientResources();
        }

        protected override void CreateChildControls()
        {
            RetentionPolicies_Extended policy = null;

            // Without an id, policy stays null, so the client gets a null Policy and both time
            // helpers return null.
            if (this.RetentionPolicyId != null)
            {
                this.Title = "Edit Retention Policy";
                policy = DB.RetentionPolicies_GetRetentionPolicy(this.RetentionPolicyId);
            }

            this.MainContent.Add(
                new KnockoutContainer(this) 
                { 
                    EntryPoint = "BmCreateOrEditRetentionPolicyPage",
                    InputArguments = new
                    {
                        ProcessPageUrl = DynamicHttpHandling.GetProcessRequestDelegateUrl(SavePolicy),
                        Policy = policy,
                        LocalStartTime = this.ParseLocalStartTime(policy),
                        LocalEndTime = this.ParseLocalEndTime(policy),
                        TimePickerFormat = new TimePickerFormatConverter().GetTimePattern(),
                        AvailableRetentionPolicyTypes = RetentionPolicyTypeCodes
                        .GetValues()
                        .Select(code => new { code, name = RetentionPolicyTypeCodes.GetName(code) }),
                        AvailableApplications = GetApplications(),
                        AvailableApplicationGroups = GetApplicationGroups(),
                        AvailableEnvironments = GetEnvironments(),
                        AvailablePipelines = GetPipelines()
                    }
                }
            );
        }

        private string ParseLocalStartTime(RetentionPolicies_Extended policy)
        {
            // Returns null unless both start and duration are set, matching the rule in
            // ValidatePolicy that they come as a pair.
            if (policy == null || policy.PurgeWindow_Start_Minutes == null || policy.PurgeWindow_Duration_Minutes == null)
                return null;

            // Anchors the stored minute offset to today's UTC midnight so ToLocalTime applies
            // today's offset; e.g. start 90 is 01:30 UTC, shown as 03:30 in a UTC+2 zone.
            DateTime date = DateTime.UtcNow.Date;
            DateTime startTimeUTC = date.AddMinutes(policy.PurgeWindow_Start_Minutes.Value);
            return startTimeUTC.ToLocalTime().ToShortTimeString();
        }

        private string ParseLocalEndTime(RetentionPolicies_Extended policy)
        {
            if (policy == null || policy.PurgeWindow_Start_Minutes == null || policy.PurgeWindow_Duration_Minutes == null)
                return null;

            DateTime date = DateTime.UtcNow.Date;
            // The end may pass midnight, but only the time of day is shown; e.g. start 1380
            // (23:00) with duration 120 gives 01:00.
            DateTime endTimeUTC = date.AddMinutes(policy.PurgeWindow_Start_Minutes.Value + policy.PurgeWindow_Duration_Minutes.Value);
            return endTimeUTC.ToLocalTime().ToShortTimeString();
        }

        private static IEnumerable<object> GetApplications()
        {
            // Grouped applications sort first (key 0) and are shown as "Group: App". Ungrouped
            // ones follow (key 1). Each block is ordered alphabetically by display name.
            return ApplicationCache.GetApplications()
                .Select(a => new
                {
                    displayName = a.ApplicationGroup_Id.HasValue ? (a.ApplicationGroup_Name + ": " + a.Application_Name) : a.Application_Name,
                    id = a.Application_Id,
                    orderByKey = a.ApplicationGroup_Id.HasValue ? 0 : 1
                })
                .OrderBy(a => a.orderByKey)
                .ThenBy(a => a.displayName);
        }

        private static IEnumerable<object> GetApplicationGroups()
        {
            return 
                from g in DB.ApplicationGroups_GetApplicationGroups()
                select (object)new { displayName = g.ApplicationGroup_Name, id = g.ApplicationGroup_Id };
        }

        private static IEnumerable<object> GetEnvironments()
        {
            return
                from e in DB.Environments_GetEnvironments()
                select (object)new { id = e.Environment_Id, displayName = e.Environment_Name };
        }

        /// <summary>
        /// Global pipelines come first, each with a "global::" prefix and in cache order.
        /// Application pipeline names follow, deduplicated case-insensitively and sorted, so
        /// "Deploy" and "deploy" in two applications produce a single entry.
        /// </summary>
        private static IEnumerable<string> GetPipelines()
        {
            foreach (var pipeline in PipelineCache.GetGlobalPipelines())
                yield return "global::" + pipeline.Name;

            var list = new SortedSet<string>(StringComparer.OrdinalIgnoreCase);
            foreach (var app in ApplicationCache.GetApplications().OrderBy(a => a.Application_Name))
            {
                foreach (var pipeline in PipelineCache.GetApplicationPipelines((ApplicationId)app.Application_Id))
                    list.Add(pipeline.Name);
            }
            foreach (var name in list)
                yield return name;
        }

        [AjaxMethod, WriteExceptionsAsText, SecuredTaskRequired(BuildMasterSecuredTask.ManageSystem)]
        private static void SavePolicy(HttpContext context)
        {
            // Validation runs before the write, so any exception from it stops the save with
            // nothing stored.
            var policy = ParseForm(context.Request.Form);
            ValidatePolicy(policy);

            DB.RetentionPolicies_CreateOrUpdateRetentionPolicy(
                policy.RetentionPolicy_Name,
                policy.PurgeType_Code,
                policy.PurgeIn_Application_Id,
                policy.PurgeIn_ApplicationGroup_Id,
                policy.PurgeIn_OnlyDeployedReleases_Indicator,
                policy.PurgeIn_OnlyRejectedBuilds_Indicator,
                policy.PurgeOrphanedArtifacts_Indicator,
                policy.PurgeIn_Pipeline_Name,
                policy.PurgeIn_Environment_Id,
                policy.Retention_Count,
                policy.Retention_Size,
                policy.Retention_Days_Count,
                policy.PurgeWindow_Start_Minutes,
                policy.PurgeWindow_Duration_Minutes,
                policy.Active_Indicator,
                AH.NullIf(policy.RetentionPolicy_Id, 0)
            );
        }

        private static void ValidatePolicy(RetentionPolicies_Extended policy)
        {
            RetentionPolicyTypeCodes.Validate(policy.PurgeType_Code);
            // An application filter and an application group filter are mutually exclusive.
            if (policy.PurgeIn_ApplicationGroup_Id != null && policy.PurgeIn_Application_Id != null)
                throw new InvalidOperationException("Cannot filter by both an application and application group.");

            // Lifted comparisons with null are false, so a null count passes and only explicit
            // values below 1 are rejected.
            if (policy.Retention_Count < 1)
                throw new ArgumentOutOfRangeException("Retention count must be a positive integer.");
            if (policy.Retention_Days_Count < 1)
                throw new ArgumentOutOfRangeException("Retention count days must be a positive integer.");

            // Start and duration must both be null or both be set.
            if ((policy.PurgeWindow_Start_Minutes == null) != (policy.PurgeWindow_Duration_Minutes == null))
                throw new InvalidOperationException("If a purge start time is supplied, and end time must be supplied as well.");

            // The start must be a minute of the day, 0 to 1439, and the duration 1 to 1440.
            // ParseForm yields durations of 0 to 1439, so equal start and end times give 0 and are
            // rejected.
            if (policy.PurgeWindow_Start_Minutes < 0 || policy.PurgeWindow_Start_Minutes >= 1440)
                throw new InvalidOperationException("The purge window start time must be a positive integer between 0 and 1440.");
            if (policy.PurgeWindow_Duration_Minutes <= 0 || policy.PurgeWindow_Duration_Minutes > 1440)
                throw new InvalidOperationException("The purge window duration must be a positive integer between 0 and 1440.");
        }

        private static RetentionPolicies_Extended ParseForm(NameValueCollection form)
        {
            // A missing or unparseable value yields false, because TryParse sets r to false when
            // it fails.
            bool parseF(string u)
            {
                bool.TryParse(u, out bool r);
                return r;
            }

            // Only the time of day of these parsed values is used below.
            var purgeFrom = AH.ParseDate(form["PurgeWindow_Start_Time"]);
            var purgeTo = AH.ParseDate(form["PurgeWindow_End_Time"]);
            TimeSpan? start = null;
            int? duration = null;
            if (purgeFrom.HasValue && purgeTo.HasValue)
            {
                // Today's local date anchors both times, so ToUniversalTime applies the offset in
                // effect today.
                var dummyNow = DateTime.Now;
                var localStart = dummyNow.Date.Add(purgeFrom.Value.TimeOfDay);
                var localEnd = dummyNow.Date.Add(purgeTo.Value.TimeOfDay);
                var utcStart = localStart.ToUniversalTime();
                var utcEnd = localEnd.ToUniversalTime();
                start = utcStart.TimeOfDay;
                // Adding 1440 before the modulo keeps windows that cross midnight positive. In
                // UTC, 22:00 to 02:00 gives -1200, plus 1440, mod 1440, which is 240 minutes.
                // Fractional minutes are truncated by the int cast.
                duration = ((int)(utcEnd - utcStart).TotalMinutes + 1440) % 1440;                
            }

            // The type code decides which fields are kept. Rejected-builds applies only to types
            // other than Release, orphaned artifacts only to Artifact, the count is cleared for
            // ExecutionLog, and the size is cleared for Build and Release.
            var purgeType = form["PurgeType_Code"];
            return new RetentionPolicies_Extended
            {
                RetentionPolicy_Name = AH.NullIf(form["RetentionPolicy_Name"], string.Empty),
                PurgeType_Code = purgeType,
                PurgeIn_Application_Id = AH.ParseInt(form["PurgeIn_Application_Id"]),
                PurgeIn_ApplicationGroup_Id = AH.ParseInt(form["PurgeIn_ApplicationGroup_Id"]),
                PurgeIn_OnlyDeployedReleases_Indicator = parseF(form["PurgeIn_OnlyDeployedReleases_Indicator"]),
                PurgeIn_OnlyRejectedBuilds_Indicator = purgeType != RetentionPolicyTypeCodes.Release && parseF(form["PurgeIn_OnlyRejectedBuilds_Indicator"]),
                PurgeOrphanedArtifacts_Indicator = purgeType == RetentionPolicyTypeCodes.Artifact ? (bool?)parseF(form["PurgeOrphanedArtifacts_Indicator"]) : null,
                PurgeIn_Environment_Id = AH.ParseInt(form["PurgeIn_Environment_Id"]),
                PurgeIn_Pipeline_Name = form["PurgeIn_Pipeline_Name"],
                Retention_Count = purgeType == RetentionPolicyTypeCodes.ExecutionLog ? null : AH.ParseInt(form["Retention_Count"]),
                Retention_Size = purgeType == RetentionPolicyTypeCodes.Build || purgeType == RetentionPolicyTypeCodes.Release ? null : (int?)AH.ParseInt(form["Retention_Size"]),
                Retention_Days_Count = AH.ParseInt(form["Retention_Days_Count"]),
                PurgeWindow_Start_Minutes = (int?)start?.TotalMinutes,
                PurgeWindow_Duration_Minutes = duration,
                Active_Indicator = parseF(form["Active_Indicator"]),
                RetentionPolicy_Id = AH.ParseInt(form["RetentionPolicy_Id"]) ?? 0
            };
        }

        /// <summary>
        /// Rewrites a .NET short time pattern into the time picker's token syntax in one regex
        /// pass; e.g. "h:mm tt" becomes "g:i a" and "HH:mm" becomes "H:i".
        /// </summary>
        private sealed class TimePickerFormatConverter
        {
            private static readonly Regex TimeFormatRegex;
            private static readonly string[] TimeFormatReplacements;

            static TimePickerFormatConverter()
            {
                var timeFormatMap = new List<KeyValuePair<string, string>>
                {
                    new KeyValuePair<string, string>(@"(?<!h)h(?!h)", "g"),
                    new KeyValuePair<string, string>(@"(?<!H)H(?!H)", "G"),
                    new KeyValuePair<string, string>(@"hh", "h"),
                    new KeyValuePair<string, string>(@"HH", "H"),
                    new KeyValuePair<string, string>(@"m{1,2}", "i"),
                    new KeyValuePair<string, string>(@"s{1,2}", "s"),
                    new KeyValuePair<string, string>(@"t{1,2}", "a")
                };

                // Each pattern is wrapped in a group named by its 1-based position in the map, and
                // ExplicitCapture keeps unnamed groups from capturing. Alternation order matters:
                // the single-letter lookaround patterns come first, so a doubled letter fails them
                // and reaches the later "hh" or "HH" entry.
                TimeFormatRegex = new Regex(string.Join("|", timeFormatMap.Select((p, i) => string.Format("(?<{0}>{1})", i + 1, p.Key))),
                    RegexOptions.ExplicitCapture | RegexOptions.Compiled | RegexOptions.Singleline | RegexOptions.CultureInvariant);
                TimeFormatReplacements = timeFormatMap.Select(p => p.Value).ToArray();
            }

            public string TimeFormat { get; set; } = System.Globalization.CultureInfo.CurrentCulture.DateTimeFormat.ShortTimePattern;

            public string GetTimePattern() => ConvertTimePattern(System.Globalization.CultureInfo.CurrentCulture.DateTimeFormat.ShortTimePattern);

            private static string ConvertTimePattern(string timePattern)
            {
                return TimeFormatRegex.Replace(
                    timePattern,
                    m => TimeFormatReplacements[m.Groups.Cast<Group>().Select((g, i) => g.Success ? i : 0).First(i => i > 0) - 1]
                );
            }
        }
    }
}
