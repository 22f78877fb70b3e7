/*
 * Defines the short string codes stored for each kind of enumerated value and maps between those
 * codes and their display names. Most nested classes follow one pattern: public constants, a
 * static read-only list of them in declaration order, GetName for code to name, Validate built on
 * GetName, and ParseName and TryParseName for name back to code. Code lookups are exact and
 * case-sensitive, while name lookups ignore case. A few classes also convert codes to and from
 * enums, CLR types or package source interfaces, and the last few only declare constants. The only
 * shared state is the per-class static lists, which are built once and never changed, so no call
 * order is needed.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;
using Privobex.Data;
using Privobex.Extensibility.Git;
using Privobex.Extensibility.IssueTrackers;
using Privobex.Extensibility.Operations;
using Privobex.Extensibility.SecureResources;
using Privobex.Extensions.PackageSources;
using Privobex.Extensions.SecureResources;

namespace Privobex.BuildMaster.Data;

#nullable enable

public static partial class Domains
{
    /// <summary>
    /// A yes/no flag kept as the single letter "Y" or "N". The member layout here is repeated by
    /// most classes below, so the notes on it apply to them too.
    /// </summary>
    [DbDataDomain]
    public static class YN
    {
        public const string Yes = "Y";
        public const string No = "N";

        /// <summary>
        /// Wraps the constants in declaration order, here Y then N, when the class is first used.
        /// Both GetValues and ToArray read from this single instance.
        /// </summary>
        private static readonly ReadOnlyCollection<string> values = new([Yes, No]);

        /// <summary>
        /// Returns the shared read-only wrapper itself rather than a copy, so enumerating it costs
        /// nothing and callers cannot add or remove codes through it.
        /// </summary>
        public static IEnumerable<string> GetValues()
        {
            return values;
        }
        /// <summary>
        /// Copies the codes into a new array on every call, so a caller may sort or overwrite the
        /// result without changing what later callers see.
        /// </summary>
        public static string[] ToArray()
        {
            return values.ToArray();
        }
        /// <summary>
        /// Matches the stored code exactly, so "y" is not accepted. A null code matches no case,
        /// falls to default and throws ArgumentOutOfRangeException just like an unknown letter.
        /// </summary>
        public static string GetName(string code)
        {
            switch (code)
            {
                case "Y": return "Yes";
                case "N": return "No";
                default: throw new ArgumentOutOfRangeException(nameof(code));
            }
        }
        /// <summary>
        /// Discards the name and keeps only the check: Validate("N") returns quietly, while
        /// Validate("No") throws ArgumentOutOfRangeException from GetName.
        /// </summary>
        public static void Validate(string code)
        {
            GetName(code);
        }
        /// <summary>
        /// The non-throwing form: it returns null for any bad input and drops the exception that
        /// the private overload builds.
        /// </summary>
        public static string? TryParseName(string name)
        {
            return TryParseName(name, out _);
        }
        /// <summary>
        /// A null result only happens after the private overload has set ex, so the throw always
        /// has an exception: ArgumentNullException for null or empty input, and ArgumentException
        /// for a name that is not known.
        /// </summary>
        public static string ParseName(string name)
        {
            return TryParseName(name, out var ex) ?? throw ex;
        }

        /// <summary>
        /// The reverse of GetName. Both failure branches assign error before they return null,
        /// which is what ParseName depends on.
        /// </summary>
        private static string? TryParseName(string name, out Exception? error)
        {
            // An empty string is reported with ArgumentNullException too, not ArgumentException.
            if (string.IsNullOrEmpty(name)) { error = new ArgumentNullException(nameof(name)); return null; }

            // Compares the whole string with ordinal, case-insensitive rules: "YES" and "yes" give
            // "Y", but " Yes" with a leading space and the code "Y" itself both give null.
            var code = name.Equals("Yes", StringComparison.OrdinalIgnoreCase) ? Yes : name.Equals("No", StringComparison.OrdinalIgnoreCase) ? No : null;
            // The rejected name is placed in the message so that a failed ParseName shows what was
            // passed.
            if (code == null) { error = new ArgumentException("Domain name " + name + " is not valid."); return null; }

            // Clears the out value on success so callers never see an exception left over from a
            // failure.
            error = null;
            return code;
        }
    }
    /// <summary>
    /// Release states whose stored codes are the words themselves. Every display name equals its
    /// code except for Cancelled.
    /// </summary>
    [DbDataDomain]
    public static class ReleaseStatus
    {
        public const string Active = "Active";
        /// <summary>
        /// The Description carries the one-l spelling that GetName returns, while the stored code
        /// keeps "Cancelled".
        /// </summary>
        [Description("Canceled")]
        public const string Cancelled = "Cancelled";
        public const string Deployed = "Deployed";

        /// <summary>
        /// Listed as Active, Cancelled, Deployed, which is the order GetValues and ToArray give
        /// back.
        /// </summary>
        private static readonly ReadOnlyCollection<string> values = new([Active, Cancelled, Deployed]);

        public static IEnumerable<string> GetValues()
        {
            return values;
        }
        public static string[] ToArray()
        {
            return values.ToArray();
        }
        /// <summary>
        /// Cases use the constants. GetName("Cancelled") gives "Canceled", and the other two codes
        /// return themselves.
        /// </summary>
        public static string GetName(string code)
        {
            switch (code)
            {
                case Active: return Active;
                case Cancelled: return "Canceled";
                case Deployed: return Deployed;
                default: throw new ArgumentOutOfRangeException(nameof(code));
            }
        }
        public static void Validate(string code)
        {
            GetName(code);
        }
        public static string? TryParseName(string name)
        {
            return TryParseName(name, out _);
        }
        public static string ParseName(string name)
        {
            // Round-trips with GetName: ParseName(GetName("Cancelled")) gives back "Cancelled".
            return TryParseName(name, out var ex) ?? throw ex;
        }

        private static string? TryParseName(string name, out Exception? error)
        {
            if (string.IsNullOrEmpty(name)) { error = new ArgumentNullException(nameof(name)); return null; }

            // Only the display spelling matches for the middle state: "canceled" gives
            // "Cancelled", but "Cancelled" itself gives null. Active and Deployed are compared
            // against their constants, so any casing of those words works.
            var code = name.Equals(Active, StringComparison.OrdinalIgnoreCase) ? Active : name.Equals("Canceled", StringComparison.OrdinalIgnoreCase) ? Cancelled : name.Equals(Deployed, StringComparison.OrdinalIgnoreCase) ? Deployed : null;
            if (code == null) { error = new ArgumentException("Domain name " + name + " is not valid."); return null; }

            error = null;
            return code;
        }
    }
    /// <summary>
    /// Release numbering schemes. Codes are run-together words and display names put a space
    /// between the words.
    /// </summary>
    [DbDataDomain]
    public static class ReleaseNumberSchemes
    {
        public const string MajorMinor = "MajorMinor";
        public const string MajorMinorRevision = "MajorMinorRevision";
        public const string DateBased = "DateBased";

        private static readonly ReadOnlyCollection<string> values = new([MajorMinor, MajorMinorRevision, DateBased]);

        public static IEnumerable<string> GetValues()
        {
            return values;
        }
        public static string[] ToArray()
        {
            return values.ToArray();
        }
        public static string GetName(string code)
        {
            switch (code)
            {
                // For example, "MajorMinorRevision" displays as "Major Minor Revision".
                case MajorMinor: return "Major Minor";
                case MajorMinorRevision: return "Major Minor Revision";
                case DateBased: return "Date Based";
                default: throw new ArgumentOutOfRangeException(nameof(code));
            }
        }
        public static void Validate(string code)
        {
            GetName(code);
        }
        public static string? TryParseName(string name)
        {
            return TryParseName(name, out _);
        }
        public static string ParseName(string name)
        {
            return TryParseName(name, out var ex) ?? throw ex;
        }

        private static string? TryParseName(string name, out Exception? error)
        {
            if (string.IsNullOrEmpty(name)) { error = new ArgumentNullException(nameof(name)); return null; }

            // Each test compares the whole string, so "Major Minor" cannot match the longer "Major
            // Minor Revision" by prefix. The spaces are required: "majorminor" gives null, while
            // "major minor" gives "MajorMinor".
            var code = name.Equals("Major Minor", StringComparison.OrdinalIgnoreCase) ? MajorMinor : name.Equals("Major Minor Revision", StringComparison.OrdinalIgnoreCase) ? MajorMinorRevision : name.Equals("Date Based", StringComparison.OrdinalIgnoreCase) ? DateBased : null;
            if (code == null) { error = new ArgumentException("Domain name " + name + " is not valid."); return null; }

            error = null;
            return code;
        }
    }
    /// <summary>
    /// Run states kept as one letter each. Executing uses "X", so the letter is not always the
    /// first letter of the name.
    /// </summary>
    [DbDataDomain]
    public static class ExecutionRunState
    {
        public const string Pending = "P";
        public const string Executing = "X";
        public const string Completed = "C";

        private static readonly ReadOnlyCollection<string> values = new([Pending, Executing, Completed]);

        public static IEnumerable<string> GetValues()
        {
            return values;
        }
        public static string[] ToArray()
        {
            return values.ToArray();
        }
        public static string GetName(string code)
        {
            switch (code)
            {
                // "P", "X" and "C" map to Pending, Executing and Completed. The lower-case letters
                // throw.
                case "P": return "Pending";
                case "X": return "Executing";
                case "C": return "Completed";
                default: throw new ArgumentOutOfRangeException(nameof(code));
            }
        }
        public static void Validate(string code)
        {
            GetName(code);
        }
        public static string? TryParseName(string name)
        {
            return TryParseName(name, out _);
        }
        public static string ParseName(string name)
        {
            return TryParseName(name, out var ex) ?? throw ex;
        }

        private static string? TryParseName(string name, out Exception? error)
        {
            if (string.IsNullOrEmpty(name)) { error = new ArgumentNullException(nameof(name)); return null; }

            // "executing" in any casing returns "X". Passing the code "X" returns null, since only
            // names are matched.
            var code = name.Equals("Pending", StringComparison.OrdinalIgnoreCase) ? Pending : name.Equals("Executing", StringComparison.OrdinalIgnoreCase) ? Executing : name.Equals("Completed", StringComparison.OrdinalIgnoreCase) ? Completed : null;
            if (code == null) { error = new ArgumentException("Domain name " + name + " is not valid."); return null; }

            error = null;
            return code;
        }
    }

    /// <summary>
    /// Outcome of an execution. Normal is stored as "S", while Warning and Error use their first
    /// letters.
    /// </summary>
    [DbDataDomain]
    public static class ExecutionStatus
    {
        public const string Normal = "S";
        public const string Warning = "W";
        public const string Error = "E";

        private static readonly ReadOnlyCollection<string> values = new([Normal, Warning, Error]);

        public static IEnumerable<string> GetValues()
        {
            return values;
        }
        public static string[] ToArray()
        {
            return values.ToArray();
        }
        public static string GetName(string code)
        {
            switch (code)
            {
                // GetName("S") returns "Normal", and "N" is not a valid code here.
                case "S": return "Normal";
                case "W": return "Warning";
                case "E": return "Error";
                default: throw new ArgumentOutOfRangeException(nameof(code));
            }
        }
        public static void Validate(string code)
        {
            GetName(code);
        }
        public static string? TryParseName(string name)
        {
            return TryParseName(name, out _);
        }
        public static string ParseName(string name)
        {
            return TryParseName(name, out var ex) ?? throw ex;
        }

        private static string? TryParseName(string name, out Exception? error)
        {
            if (string.IsNullOrEmpty(name)) { error = new ArgumentNullException(nameof(name)); return null; }

            // "NORMAL" parses to "S", which shows that the name and the code differ in letter.
            var code = name.Equals("Normal", StringComparison.OrdinalIgnoreCase) ? Normal : name.Equals("Warning", StringComparison.OrdinalIgnoreCase) ? Warning : name.Equals("Error", StringComparison.OrdinalIgnoreCase) ? Error : null;
            if (code == null) { error = new ArgumentException("Domain name " + name + " is not valid."); return null; }

            error = null;
            return code;
        }
    }
    /// <summary>
    /// Nine ways an execution can start, each one letter. Where a Description is present it matches
    /// the GetName text; Manual and RetentionPolicy have none, but GetName still names them.
    /// </summary>
    [DbDataDomain]
    public static class ExecutionMode
    {
        /// <summary>
        /// This Description text is the exact name that TryParseName looks for, parentheses
        /// included.
        /// </summary>
        [Description("Build (Pipeline Target)")]
        public const string PipelineStageTarget = "B";
        [Description("DB Change Script")]
        public const string DatabaseChangeScript = "D";
        [Description("Event Listener")]
        public const string EventListener = "E";
        public const string Manual = "M";
        [Description("Triggered Build")]
        public const string BuildTrigger = "T";
        public const string RetentionPolicy = "R";
        [Description("Build (Pipeline Stage)")]
        public const string PipelineStage = "S";
        [Description("Build (Script)")]
        public const string AdHocBuild = "H";
        [Description("Event (Build Complete)")]
        public const string BuildCompletion = "P";

        /// <summary>
        /// Kept in declaration order, from "B" first to "P" last, not in alphabetical order.
        /// Callers that list these get that order.
        /// </summary>
        private static readonly ReadOnlyCollection<string> values = new([PipelineStageTarget, DatabaseChangeScript, EventListener, Manual, BuildTrigger, RetentionPolicy, PipelineStage, AdHocBuild, BuildCompletion]);

        public static IEnumerable<string> GetValues()
        {
            return values;
        }
        public static string[] ToArray()
        {
            return values.ToArray();
        }
        public static string GetName(string code)
        {
            switch (code)
            {
                // Several names begin with "Build (" and are told apart only by the text in the
                // parentheses, for example "B" (Pipeline Target) against "S" (Pipeline Stage).
                case "B": return "Build (Pipeline Target)";
                case "D": return "DB Change Script";
                case "E": return "Event Listener";
                case "M": return "Manual";
                case "T": return "Triggered Build";
                case "R": return "Retention Policy";
                case "S": return "Build (Pipeline Stage)";
                case "H": return "Build (Script)";
                case "P": return "Event (Build Complete)";
                default: throw new ArgumentOutOfRangeException(nameof(code));
            }
        }
        public static void Validate(string code)
        {
            GetName(code);
        }
        public static string? TryParseName(string name)
        {
            return TryParseName(name, out _);
        }
        public static string ParseName(string name)
        {
            return TryParseName(name, out var ex) ?? throw ex;
        }

        private static string? TryParseName(string name, out Exception? error)
        {
            if (string.IsNullOrEmpty(name)) { error = new ArgumentNullException(nameof(name)); return null; }

            // The tests run in order and the first full match wins. Because every name is
            // distinct, the order does not change any result. "build (script)" gives "H", "event
            // (build complete)" gives "P", and "Build" alone gives null.
            var code = name.Equals("Build (Pipeline Target)", StringComparison.OrdinalIgnoreCase) ? PipelineStageTarget : name.Equals("DB Change Script", StringComparison.OrdinalIgnoreCase) ? DatabaseChangeScript : name.Equals("Event Listener", StringComparison.OrdinalIgnoreCase) ? EventListener : name.Equals("Manual", StringComparison.OrdinalIgnoreCase) ? Manual : name.Equals("Triggered Build", StringComparison.OrdinalIgnoreCase) ? BuildTrigger : name.Equals("Retention Policy", StringComparison.OrdinalIgnoreCase) ? RetentionPolicy : name.Equals("Build (Pipeline Stage)", StringComparison.OrdinalIgnoreCase) ? PipelineStage : name.Equals("Build (Script)", StringComparison.OrdinalIgnoreCase) ? AdHocBuild : name.Equals("Event (Build Complete)", StringComparison.OrdinalIgnoreCase) ? BuildCompletion : null;
            if (code == null) { error = new ArgumentException("Domain name " + name + " is not valid."); return null; }

            error = null;
            return code;
        }
    }
    /// <summary>
    /// Report formats kept as one letter each, with a Description on every constant.
    /// </summary>
    [DbDataDomain]
    public static class BuildReportOutputTypes
    {
        [Description("HTML")]
        public const string Html = "H";
        [Description("Zipped HTML")]
        public const string ZippedHtml = "Z";
        [Description("Plain Text")]
        public const string PlainText = "T";

        private static readonly ReadOnlyCollection<string> values = new([Html, ZippedHtml, PlainText]);

        public static IEnumerable<string> GetValues()
        {
            return values;
        }
        public static string[] ToArray()
        {
            return values.ToArray();
        }
        public static string GetName(string code)
        {
            switch (code)
            {
                // "H", "Z" and "T" map to "HTML", "Zipped HTML" and "Plain Text".
                case "H": return "HTML";
                case "Z": return "Zipped HTML";
                case "T": return "Plain Text";
                default: throw new ArgumentOutOfRangeException(nameof(code));
            }
        }
        public static void Validate(string code)
        {
            GetName(code);
        }
        public static string? TryParseName(string name)
        {
            return TryParseName(name, out _);
        }
        public static string ParseName(string name)
        {
            return TryParseName(name, out var ex) ?? throw ex;
        }

        private static string? TryParseName(string name, out Exception? error)
        {
            if (string.IsNullOrEmpty(name)) { error = new ArgumentNullException(nameof(name)); return null; }

            // "html" gives "H". "Zipped" alone fails because the whole name "Zipped HTML" is
            // needed.
            var code = name.Equals("HTML", StringComparison.OrdinalIgnoreCase) ? Html : name.Equals("Zipped HTML", StringComparison.OrdinalIgnoreCase) ? ZippedHtml : name.Equals("Plain Text", StringComparison.OrdinalIgnoreCase) ? PlainText : null;
            if (code == null) { error = new ArgumentException("Domain name " + name + " is not valid."); return null; }

            error = null;
            return code;
        }
    }
    /// <summary>
    /// Build states whose codes are the words themselves, so GetName returns each code unchanged.
    /// </summary>
    [DbDataDomain]
    public static class BuildStatus
    {
        public const string Active = "Active";
        public const string Deployed = "Deployed";
        public const string Rejected = "Rejected";

        private static readonly ReadOnlyCollection<string> values = new([Active, Deployed, Rejected]);

        public static IEnumerable<string> GetValues()
        {
            return values;
        }
        public static string[] ToArray()
        {
            return values.ToArray();
        }
        public static string GetName(string code)
        {
            switch (code)
            {
                // Because the cases use the constants, "active" in lower case still throws even
                // though it parses.
                case Active: return Active;
                case Deployed: return Deployed;
                case Rejected: return Rejected;
                default: throw new ArgumentOutOfRangeException(nameof(code));
            }
        }
        public static void Validate(string code)
        {
            GetName(code);
        }
        public static string? TryParseName(string name)
        {
            return TryParseName(name, out _);
        }
        public static string ParseName(string name)
        {
            return TryParseName(name, out var ex) ?? throw ex;
        }

        private static string? TryParseName(string name, out Exception? error)
        {
            if (string.IsNullOrEmpty(name)) { error = new ArgumentNullException(nameof(name)); return null; }

            // Parsing returns the canonical casing of the code: "DEPLOYED" gives "Deployed". This
            // lets parse be used to normalise input before it is stored.
            var code = name.Equals(Active, StringComparison.OrdinalIgnoreCase) ? Active : name.Equals(Deployed, StringComparison.OrdinalIgnoreCase) ? Deployed : name.Equals(Rejected, StringComparison.OrdinalIgnoreCase) ? Rejected : null;
            if (code == null) { error = new ArgumentException("Domain name " + name + " is not valid."); return null; }

            error = null;
            return code;
        }
    }
    /// <summary>
    /// Build numbering schemes. Only DateTimeBased has a display name that differs from its code.
    /// </summary>
    [DbDataDomain]
    public static class BuildNumberSchemes
    {
        public const string Sequential = "Sequential";
        public const string DateTimeBased = "DateTimeBased";
        public const string Unique = "Unique";

        private static readonly ReadOnlyCollection<string> values = new([Sequential, DateTimeBased, Unique]);

        public static IEnumerable<string> GetValues()
        {
            return values;
        }
        public static string[] ToArray()
        {
            return values.ToArray();
        }
        public static string GetName(string code)
        {
            switch (code)
            {
                case Sequential: return Sequential;
                // "DateTimeBased" is shown as "Date Time Based". The other two codes display as
                // themselves.
                case DateTimeBased: return "Date Time Based";
                case Unique: return Unique;
                default: throw new ArgumentOutOfRangeException(nameof(code));
            }
        }
        public static void Validate(string code)
        {
            GetName(code);
        }
        public static string? TryParseName(string name)
        {
            return TryParseName(name, out _);
        }
        public static string ParseName(string name)
        {
            return TryParseName(name, out var ex) ?? throw ex;
        }

        private static string? TryParseName(string name, out Exception? error)
        {
            if (string.IsNullOrEmpty(name)) { error = new ArgumentNullException(nameof(name)); return null; }

            // "date time based" gives "DateTimeBased", while the code spelling "DateTimeBased"
            // gives null. "sequential" gives "Sequential".
            var code = name.Equals(Sequential, StringComparison.OrdinalIgnoreCase) ? Sequential : name.Equals("Date Time Based", StringComparison.OrdinalIgnoreCase) ? DateTimeBased : name.Equals(Unique, StringComparison.OrdinalIgnoreCase) ? Unique : null;
            if (code == null) { error = new ArgumentException("Domain name " + name + " is not valid."); return null; }

            error = null;
            return code;
        }
    }
    /// <summary>
    /// Promotion states stored as whole words. Only AwaitingExecution gets a spaced display name.
    /// </summary>
    [DbDataDomain]
    public static class PromotionStatus
    {
        public const string AwaitingExecution = "AwaitingExecution";
        public const string Executing = "Executing";
        public const string Failed = "Failed";
        public const string Completed = "Completed";

        private static readonly ReadOnlyCollection<string> values = new([AwaitingExecution, Executing, Failed, Completed]);

        public static IEnumerable<string> GetValues()
        {
            return values;
        }
        public static string[] ToArray()
        {
            return values.ToArray();
        }
        public static string GetName(string code)
        {
            switch (code)
            {
                // "AwaitingExecution" displays as "Awaiting Execution". Executing, Failed and
                // Completed return their own code.
                case AwaitingExecution: return "Awaiting Execution";
                case Executing: return Executing;
                case Failed: return Failed;
                case Completed: return Completed;
                default: throw new ArgumentOutOfRangeException(nameof(code));
            }
        }
        public static void Validate(string code)
        {
            GetName(code);
        }
        public static string? TryParseName(string name)
        {
            return TryParseName(name, out _);
        }
        public static string ParseName(string name)
        {
            return TryParseName(name, out var ex) ?? throw ex;
        }

        private static string? TryParseName(string name, out Exception? error)
        {
            if (string.IsNullOrEmpty(name)) { error = new ArgumentNullException(nameof(name)); return null; }

            // "awaiting execution" gives "AwaitingExecution". The other three are compared against
            // their constants in any case.
            var code = name.Equals("Awaiting Execution", StringComparison.OrdinalIgnoreCase) ? AwaitingExecution : name.Equals(Executing, StringComparison.OrdinalIgnoreCase) ? Executing : name.Equals(Failed, StringComparison.OrdinalIgnoreCase) ? Failed : name.Equals(Completed, StringComparison.OrdinalIgnoreCase) ? Completed : null;
            if (code == null) { error = new ArgumentException("Domain name " + name + " is not valid."); return null; }

            error = null;
            return code;
        }
    }
    /// <summary>
    /// Server states kept as fixed five-character upper-case codes, with readable names produced by
    /// GetName.
    /// </summary>
    [DbDataDomain]
    public static class ServerStatus
    {
        public const string Unknown = "UNKWN";
        public const string Ready = "READY";
        public const string Executing = "EXECU";
        public const string Checking = "CHKST";
        public const string Updating = "UPDAT";
        public const string Error = "ERROR";
        public const string Outdated = "OUTDT";
        /// <summary>
        /// The Description holds the same name that GetName gives for "FORCE".
        /// </summary>
        [Description("Pending Forced Update")]
        public const string ForcingUpdate = "FORCE";
        public const string Locked = "LOCKD";

        /// <summary>
        /// Nine codes in declaration order, starting with "UNKWN" and ending with "LOCKD".
        /// </summary>
        private static readonly ReadOnlyCollection<string> values = new([Unknown, Ready, Executing, Checking, Updating, Error, Outdated, ForcingUpdate, Locked]);

        public static IEnumerable<string> GetValues()
        {
            return values;
        }
        public static string[] ToArray()
        {
            return values.ToArray();
        }
        public static string GetName(string code)
        {
            switch (code)
            {
                // Cases use the constants, so only the exact upper-case codes are accepted.
                // "ready" throws.
                case Unknown: return "Unknown";
                case Ready: return "Ready";
                case Executing: return "Executing";
                case Checking: return "Checking";
                case Updating: return "Updating";
                case Error: return "Error";
                case Outdated: return "Outdated";
                // The one name here that is not a single word: "FORCE" shows as "Pending Forced
                // Update".
                case ForcingUpdate: return "Pending Forced Update";
                case Locked: return "Locked";
                default: throw new ArgumentOutOfRangeException(nameof(code));
            }
        }
        public static void Validate(string code)
        {
            GetName(code);
        }
        public static string? TryParseName(string name)
        {
            return TryParseName(name, out _);
        }
        public static string ParseName(string name)
        {
            return TryParseName(name, out var ex) ?? throw ex;
        }

        private static string? TryParseName(string name, out Exception? error)
        {
            if (string.IsNullOrEmpty(name)) { error = new ArgumentNullException(nameof(name)); return null; }

            // "pending forced update" gives "FORCE", and "Forcing Update" gives null. "Error"
            // gives "ERROR", and the code text itself is only accepted because it equals the name
            // apart from case.
            var code = name.Equals("Unknown", StringComparison.OrdinalIgnoreCase) ? Unknown : name.Equals("Ready", StringComparison.OrdinalIgnoreCase) ? Ready : name.Equals("Executing", StringComparison.OrdinalIgnoreCase) ? Executing : name.Equals("Checking", StringComparison.OrdinalIgnoreCase) ? Checking : name.Equals("Updating", StringComparison.OrdinalIgnoreCase) ? Updating : name.Equals("Error", StringComparison.OrdinalIgnoreCase) ? Error : name.Equals("Outdated", StringComparison.OrdinalIgnoreCase) ? Outdated : name.Equals("Pending Forced Update", StringComparison.OrdinalIgnoreCase) ? ForcingUpdate : name.Equals("Locked", StringComparison.OrdinalIgnoreCase) ? Locked : null;
            if (code == null) { error = new ArgumentException("Domain name " + name + " is not valid."); return null; }

            error = null;
            return code;
        }
    }
    /// <summary>
    /// Shape of a variable's value: "S" scalar, "V" vector, "M" map.
    /// </summary>
    [DbDataDomain]
    public static class VariableValueType
    {
        public const string Scalar = "S";
        public const string Vector = "V";
        public const string Map = "M";

        private static readonly ReadOnlyCollection<string> values = new([Scalar, Vector, Map]);

        public static IEnumerable<string> GetValues()
        {
            return values;
        }
        public static string[] ToArray()
        {
            return values.ToArray();
        }
        public static string GetName(string code)
        {
            switch (code)
            {
                // "V" gives "Vector". Any code outside these three throws
                // ArgumentOutOfRangeException.
                case "S": return "Scalar";
                case "V": return "Vector";
                case "M": return "Map";
                default: throw new ArgumentOutOfRangeException(nameof(code));
            }
        }
        public static void Validate(string code)
        {
            GetName(code);
        }
        public static string? TryParseName(string name)
        {
            return TryParseName(name, out _);
        }
        public static string ParseName(string name)
        {
            return TryParseName(name, out var ex) ?? throw ex;
        }

        private static string? TryParseName(string name, out Exception? error)
        {
            if (string.IsNullOrEmpty(name)) { error = new ArgumentNullException(nameof(name)); return null; }

            // "map" gives "M". Plural or abbreviated forms such as "Maps" give null.
            var code = name.Equals("Scalar", StringComparison.OrdinalIgnoreCase) ? Scalar : name.Equals("Vector", StringComparison.OrdinalIgnoreCase) ? Vector : name.Equals("Map", StringComparison.OrdinalIgnoreCase) ? Map : null;
            if (code == null) { error = new ArgumentException("Domain name " + name + " is not valid."); return null; }

            error = null;
            return code;
        }
    }
    /// <summary>
    /// Test outcomes, each stored as its first letter.
    /// </summary>
    [DbDataDomain]
    public static class TestStatusCodes
    {
        public const string Passed = "P";
        public const string Failed = "F";
        public const string Inconclusive = "I";

        private static readonly ReadOnlyCollection<string> values = new([Passed, Failed, Inconclusive]);

        public static IEnumerable<string> GetValues()
        {
            return values;
        }
        public static string[] ToArray()
        {
            return values.ToArray();
        }
        public static string GetName(string code)
        {
            switch (code)
            {
                case "P": return "Passed";
                case "F": return "Failed";
                case "I": return "Inconclusive";
                default: throw new ArgumentOutOfRangeException(nameof(code));
            }
        }
        public static void Validate(string code)
        {
            GetName(code);
        }
        public static string? TryParseName(string name)
        {
            return TryParseName(name, out _);
        }
        public static string ParseName(string name)
        {
            return TryParseName(name, out var ex) ?? throw ex;
        }

        private static string? TryParseName(string name, out Exception? error)
        {
            if (string.IsNullOrEmpty(name)) { error = new ArgumentNullException(nameof(name)); return null; }

            // "inconclusive" gives "I". The letters "P", "F" and "I" are not accepted as names.
            var code = name.Equals("Passed", StringComparison.OrdinalIgnoreCase) ? Passed : name.Equals("Failed", StringComparison.OrdinalIgnoreCase) ? Failed : name.Equals("Inconclusive", StringComparison.OrdinalIgnoreCase) ? Inconclusive : null;
            if (code == null) { error = new ArgumentException("Domain name " + name + " is not valid."); return null; }

            error = null;
            return code;
        }
    }

    /// <summary>
    /// Ways a configuration file is transformed. Two codes share the name prefix "XSLT" and differ
    /// only in the text in parentheses.
    /// </summary>
    [DbDataDomain]
    public static class ConfigurationFileTransformTypeCodes
    {
        [Description("Key/value pairs")]
        public const string KeyValuePair = "K";
        /// <summary>
        /// The exact name that parsing needs for "S", which is also what GetName returns.
        /// </summary>
        [Description("XSLT (XML document as template)")]
        public const string XSLT = "S";
        [Description("XSLT (XSL stylesheet as template)")]
        public const string InverseXSLT = "I";

        private static readonly ReadOnlyCollection<string> values = new([KeyValuePair, XSLT, InverseXSLT]);

        public static IEnumerable<string> GetValues()
        {
            return values;
        }
        public static string[] ToArray()
        {
            return values.ToArray();
        }
        public static string GetName(string code)
        {
            switch (code)
            {
                // "S" and "I" both start with "XSLT (", so anything shown to users has to keep the
                // parenthesised part to stay unambiguous.
                case "K": return "Key/value pairs";
                case "S": return "XSLT (XML document as template)";
                case "I": return "XSLT (XSL stylesheet as template)";
                default: throw new ArgumentOutOfRangeException(nameof(code));
            }
        }
        public static void Validate(string code)
        {
            GetName(code);
        }
        public static string? TryParseName(string name)
        {
            return TryParseName(name, out _);
        }
        public static string ParseName(string name)
        {
            return TryParseName(name, out var ex) ?? throw ex;
        }

        private static string? TryParseName(string name, out Exception? error)
        {
            if (string.IsNullOrEmpty(name)) { error = new ArgumentNullException(nameof(name)); return null; }

            // "XSLT" alone gives null. The full text such as "xslt (xsl stylesheet as template)"
            // is needed and gives "I".
            var code = name.Equals("Key/value pairs", StringComparison.OrdinalIgnoreCase) ? KeyValuePair : name.Equals("XSLT (XML document as template)", StringComparison.OrdinalIgnoreCase) ? XSLT : name.Equals("XSLT (XSL stylesheet as template)", StringComparison.OrdinalIgnoreCase) ? InverseXSLT : null;
            if (code == null) { error = new ArgumentException("Domain name " + name + " is not valid."); return null; }

            error = null;
            return code;
        }
    }
    /// <summary>
    /// Kinds of configuration file. "K" has the same letter and name as in the transform codes, but
    /// these constants are separate from those.
    /// </summary>
    [DbDataDomain]
    public static class ConfigurationFileConfigTypeCodes
    {
        [Description("Key/value pairs")]
        public const string KeyValuePair = "K";
        [Description("Docker")]
        public const string Docker = "D";
        [Description("Compose")]
        public const string Compose = "C";
        [Description("Standard")]
        public const string Standard = "S";

        private static readonly ReadOnlyCollection<string> values = new([KeyValuePair, Docker, Compose, Standard]);

        public static IEnumerable<string> GetValues()
        {
            return values;
        }
        public static string[] ToArray()
        {
            return values.ToArray();
        }
        public static string GetName(string code)
        {
            switch (code)
            {
                // "S" here means Standard, unlike "S" in the transform codes, so a code only makes
                // sense together with its domain.
                case "K": return "Key/value pairs";
                case "D": return "Docker";
                case "C": return "Compose";
                case "S": return "Standard";
                default: throw new ArgumentOutOfRangeException(nameof(code));
            }
        }
        public static void Validate(string code)
        {
            GetName(code);
        }
        public static string? TryParseName(string name)
        {
            return TryParseName(name, out _);
        }
        public static string ParseName(string name)
        {
            return TryParseName(name, out var ex) ?? throw ex;
        }

        private static string? TryParseName(string name, out Exception? error)
        {
            if (string.IsNullOrEmpty(name)) { error = new ArgumentNullException(nameof(name)); return null; }

            // "docker" gives "D", and "key/value pairs" gives "K".
            var code = name.Equals("Key/value pairs", StringComparison.OrdinalIgnoreCase) ? KeyValuePair : name.Equals("Docker", StringComparison.OrdinalIgnoreCase) ? Docker : name.Equals("Compose", StringComparison.OrdinalIgnoreCase) ? Compose : name.Equals("Standard", StringComparison.OrdinalIgnoreCase) ? Standard : null;
            if (code == null) { error = new ArgumentException("Domain name " + name + " is not valid."); return null; }

            error = null;
            return code;
        }
    }
    /// <summary>
    /// How variables are replaced in a configuration file, stored as one letter each.
    /// </summary>
    [DbDataDomain]
    public static class ConfigurationFileVariableReplacementCodes
    {
        [Description("None")]
        public const string None = "N";
        [Description("Simple")]
        public const string Simple = "S";
        [Description("Advanced")]
        public const string Advanced = "A";

        private static readonly ReadOnlyCollection<string> values = new([None, Simple, Advanced]);

        public static IEnumerable<string> GetValues()
        {
            return values;
        }
        public static string[] ToArray()
        {
            return values.ToArray();
        }
        public static string GetName(string code)
        {
            switch (code)
            {
                // "N" gives "None". This is a real value, not an absent one.
                case "N": return "None";
                case "S": return "Simple";
                case "A": return "Advanced";
                default: throw new ArgumentOutOfRangeException(nameof(code));
            }
        }
        public static void Validate(string code)
        {
            GetName(code);
        }
        public static string? TryParseName(string name)
        {
            return TryParseName(name, out _);
        }
        public static string ParseName(string name)
        {
            return TryParseName(name, out var ex) ?? throw ex;
        }

        private static string? TryParseName(string name, out Exception? error)
        {
            if (string.IsNullOrEmpty(name)) { error = new ArgumentNullException(nameof(name)); return null; }

            // "none" parses to "N". An empty string is still rejected with ArgumentNullException
            // rather than being read as None.
            var code = name.Equals("None", StringComparison.OrdinalIgnoreCase) ? None : name.Equals("Simple", StringComparison.OrdinalIgnoreCase) ? Simple : name.Equals("Advanced", StringComparison.OrdinalIgnoreCase) ? Advanced : null;
            if (code == null) { error = new ArgumentException("Domain name " + name + " is not valid."); return null; }

            error = null;
            return code;
        }
    }
    /// <summary>
    /// Editors for configuration file instances, one letter each.
    /// </summary>
    [DbDataDomain]
    public static class ConfigurationFileInstanceEditorTypes
    {
        [Description("Plain text")]
        public const string PlainText = "T";
        [Description("Key/value pairs")]
        public const string KeyValuePair = "K";
        [Description("Container configuration file")]
        public const string ContainerConfigFile = "C";
        [Description("XML")]
        public const string Xml = "X";

        private static readonly ReadOnlyCollection<string> values = new([PlainText, KeyValuePair, ContainerConfigFile, Xml]);

        public static IEnumerable<string> GetValues()
        {
            return values;
        }
        public static string[] ToArray()
        {
            return values.ToArray();
        }
        public static string GetName(string code)
        {
            switch (code)
            {
                // The display name is "Plain text" with a lower-case t. Parsing ignores case, so
                // "Plain Text" also gives "T".
                case "T": return "Plain text";
                case "K": return "Key/value pairs";
                case "C": return "Container configuration file";
                case "X": return "XML";
                default: throw new ArgumentOutOfRangeException(nameof(code));
            }
        }
        public static void Validate(string code)
        {
            GetName(code);
        }
        public static string? TryParseName(string name)
        {
            return TryParseName(name, out _);
        }
        public static string ParseName(string name)
        {
            return TryParseName(name, out var ex) ?? throw ex;
        }

        private static string? TryParseName(string name, out Exception? error)
        {
            if (string.IsNullOrEmpty(name)) { error = new ArgumentNullException(nameof(name)); return null; }

            // "container configuration file" gives "C", and "xml" gives "X".
            var code = name.Equals("Plain text", StringComparison.OrdinalIgnoreCase) ? PlainText : name.Equals("Key/value pairs", StringComparison.OrdinalIgnoreCase) ? KeyValuePair : name.Equals("Container configuration file", StringComparison.OrdinalIgnoreCase) ? ContainerConfigFile : name.Equals("XML", StringComparison.OrdinalIgnoreCase) ? Xml : null;
            if (code == null) { error = new ArgumentException("Domain name " + name + " is not valid."); return null; }

            error = null;
            return code;
        }
    }
    /// <summary>
    /// The older package source type codes: the same letters as <see cref="PackageTypes"/>.
    /// </summary>
    [DbDataDomain]
    public static class PackageSourceTypes
    {
        /// <summary>
        /// Each one is set from the matching PackageTypes constant, so the two always hold the same
        /// letter. Only two of the five package types are declared here.
        /// </summary>
        public const string Universal = PackageTypes.Universal;
        public const string NuGet = PackageTypes.NuGet;
    }
    /// <summary>
    /// Package types kept as one letter each, with conversions to and from AttachedPackageType and
    /// package source interfaces as well as the usual name methods.
    /// </summary>
    [DbDataDomain]
    public static class PackageTypes
    {
        public const string Universal = "U";
        [Description("NuGet")]
        public const string NuGet = "N";
        /// <summary>
        /// npm is stored as "J", not "N", because "N" is already NuGet.
        /// </summary>
        [Description("npm")]
        public const string Npm = "J";
        public const string Maven = "M";
        public const string PyPi = "P";
        /// <summary>
        /// Returns literal letters equal to the constants below. It is the inverse of
        /// ToAttachedPackageType for the five enum members.
        /// </summary>
        public static string FromAttachedPackageType(AttachedPackageType type)
        {
            switch (type)
            {
                case AttachedPackageType.Universal: return "U";
                case AttachedPackageType.NuGet: return "N";
                case AttachedPackageType.Npm: return "J";
                case AttachedPackageType.Maven: return "M";
                case AttachedPackageType.PyPi: return "P";
                // Reached for any enum value outside the five, such as an integer cast to
                // AttachedPackageType.
                default:
                    throw new ArgumentOutOfRangeException(nameof(type));
            }
        }
        /// <summary>
        /// The interface patterns are tried top to bottom and the first match wins. An object
        /// implementing both INuGetPackageSource and another listed interface therefore gets "N".
        /// </summary>
        public static string FromPackageSource(IPackageSource source)
        {
            // An unmatched source throws, with its runtime type name in the message to show which
            // implementation was not mapped.
            return source switch
            {
                INuGetPackageSource => PackageTypes.NuGet,
                IUniversalPackageSource => PackageTypes.Universal,
                INpmPackageSource => PackageTypes.Npm,
                IMavenPackageSource => PackageTypes.Maven,
                IPyPiPackageSource => PackageTypes.PyPi,
                _ => throw new ArgumentOutOfRangeException(nameof(source), "Unknown type: " + source.GetType().Name),
            };
        }
        /// <summary>
        /// Cases use the constants, so "J" gives Npm while "j" throws.
        /// </summary>
        public static AttachedPackageType ToAttachedPackageType(string typeCode)
        {
            switch (typeCode)
            {
                case PackageTypes.Universal: return AttachedPackageType.Universal;
                case PackageTypes.NuGet: return AttachedPackageType.NuGet;
                case PackageTypes.Npm: return AttachedPackageType.Npm;
                case PackageTypes.Maven: return AttachedPackageType.Maven;
                case PackageTypes.PyPi: return AttachedPackageType.PyPi;
                default: throw new ArgumentOutOfRangeException(nameof(typeCode));
            }
        }

        /// <summary>
        /// Lists the five codes in declaration order: U, N, J, M, P.
        /// </summary>
        private static readonly ReadOnlyCollection<string> values = new([Universal, NuGet, Npm, Maven, PyPi]);

        public static IEnumerable<string> GetValues()
        {
            return values;
        }
        public static string[] ToArray()
        {
            return values.ToArray();
        }
        public static string GetName(string code)
        {
            switch (code)
            {
                case "U": return "Universal";
                case "N": return "NuGet";
                case "J": return "npm";
                case "M": return "Maven";
                // The display name for "P" has a space: "Py Pi".
                case "P": return "Py Pi";
                default: throw new ArgumentOutOfRangeException(nameof(code));
            }
        }
        public static void Validate(string code)
        {
            GetName(code);
        }
        public static string? TryParseName(string name)
        {
            return TryParseName(name, out _);
        }
        public static string ParseName(string name)
        {
            return TryParseName(name, out var ex) ?? throw ex;
        }

        private static string? TryParseName(string name, out Exception? error)
        {
            if (string.IsNullOrEmpty(name)) { error = new ArgumentNullException(nameof(name)); return null; }

            // Names are matched case-insensitively: "NPM" gives "J", "py pi" gives "P", but "PyPi"
            // without the space gives null.
            var code = name.Equals("Universal", StringComparison.OrdinalIgnoreCase) ? Universal : name.Equals("NuGet", StringComparison.OrdinalIgnoreCase) ? NuGet : name.Equals("npm", StringComparison.OrdinalIgnoreCase) ? Npm : name.Equals("Maven", StringComparison.OrdinalIgnoreCase) ? Maven : name.Equals("Py Pi", StringComparison.OrdinalIgnoreCase) ? PyPi : null;
            if (code == null) { error = new ArgumentException("Domain name " + name + " is not valid."); return null; }

            error = null;
            return code;
        }
    }
    /// <summary>
    /// What a retention policy applies to, one letter each.
    /// </summary>
    [DbDataDomain]
    public static class RetentionPolicyTypeCodes
    {
        public const string Release = "R";
        public const string Build = "B";
        public const string ExecutionLog = "L";
        public const string Artifact = "A";

        private static readonly ReadOnlyCollection<string> values = new([Release, Build, ExecutionLog, Artifact]);

        public static IEnumerable<string> GetValues()
        {
            return values;
        }
        public static string[] ToArray()
        {
            return values.ToArray();
        }
        public static string GetName(string code)
        {
            switch (code)
            {
                case "R": return "Release";
                case "B": return "Build";
                // The only two-word name: "L" displays as "Execution Log".
                case "L": return "Execution Log";
                case "A": return "Artifact";
                default: throw new ArgumentOutOfRangeException(nameof(code));
            }
        }
        public static void Validate(string code)
        {
            GetName(code);
        }
        public static string? TryParseName(string name)
        {
            return TryParseName(name, out _);
        }
        public static string ParseName(string name)
        {
            return TryParseName(name, out var ex) ?? throw ex;
        }

        private static string? TryParseName(string name, out Exception? error)
        {
            if (string.IsNullOrEmpty(name)) { error = new ArgumentNullException(nameof(name)); return null; }

            // "execution log" gives "L", and "Log" alone gives null.
            var code = name.Equals("Release", StringComparison.OrdinalIgnoreCase) ? Release : name.Equals("Build", StringComparison.OrdinalIgnoreCase) ? Build : name.Equals("Execution Log", StringComparison.OrdinalIgnoreCase) ? ExecutionLog : name.Equals("Artifact", StringComparison.OrdinalIgnoreCase) ? Artifact : null;
            if (code == null) { error = new ArgumentException("Domain name " + name + " is not valid."); return null; }

            error = null;
            return code;
        }
    }
    /// <summary>
    /// Plan kinds. Module is stored as "T", not "M".
    /// </summary>
    [DbDataDomain]
    public static class PlanTypes
    {
        /// <summary>
        /// The Description matches the GetName text for "T".
        /// </summary>
        [Description("Module")]
        public const string Module = "T";
        [Description("Deployment Plan")]
        public const string Deployment = "D";

        private static readonly ReadOnlyCollection<string> values = new([Module, Deployment]);

        public static IEnumerable<string> GetValues()
        {
            return values;
        }
        public static string[] ToArray()
        {
            return values.ToArray();
        }
        public static string GetName(string code)
        {
            switch (code)
            {
                case "T": return "Module";
                // "D" displays as "Deployment Plan", which is longer than the constant's name.
                case "D": return "Deployment Plan";
                default: throw new ArgumentOutOfRangeException(nameof(code));
            }
        }
        public static void Validate(string code)
        {
            GetName(code);
        }
        public static string? TryParseName(string name)
        {
            return TryParseName(name, out _);
        }
        public static string ParseName(string name)
        {
            return TryParseName(name, out var ex) ?? throw ex;
        }

        private static string? TryParseName(string name, out Exception? error)
        {
            if (string.IsNullOrEmpty(name)) { error = new ArgumentNullException(nameof(name)); return null; }

            // "Deployment" alone gives null. Only the full "Deployment Plan" in any case gives
            // "D".
            var code = name.Equals("Module", StringComparison.OrdinalIgnoreCase) ? Module : name.Equals("Deployment Plan", StringComparison.OrdinalIgnoreCase) ? Deployment : null;
            if (code == null) { error = new ArgumentException("Domain name " + name + " is not valid."); return null; }

            error = null;
            return code;
        }
    }
    /// <summary>
    /// Calendar scopes stored as first letters.
    /// </summary>
    [DbDataDomain]
    public static class CalendarTypes
    {
        public const string Personal = "P";
        public const string Team = "T";
        public const string Global = "G";

        private static readonly ReadOnlyCollection<string> values = new([Personal, Team, Global]);

        public static IEnumerable<string> GetValues()
        {
            return values;
        }
        public static string[] ToArray()
        {
            return values.ToArray();
        }
        public static string GetName(string code)
        {
            switch (code)
            {
                case "P": return "Personal";
                case "T": return "Team";
                case "G": return "Global";
                default: throw new ArgumentOutOfRangeException(nameof(code));
            }
        }
        public static void Validate(string code)
        {
            GetName(code);
        }
        public static string? TryParseName(string name)
        {
            return TryParseName(name, out _);
        }
        public static string ParseName(string name)
        {
            return TryParseName(name, out var ex) ?? throw ex;
        }

        private static string? TryParseName(string name, out Exception? error)
        {
            if (string.IsNullOrEmpty(name)) { error = new ArgumentNullException(nameof(name)); return null; }

            // "team" gives "T", and "global" gives "G".
            var code = name.Equals("Personal", StringComparison.OrdinalIgnoreCase) ? Personal : name.Equals("Team", StringComparison.OrdinalIgnoreCase) ? Team : name.Equals("Global", StringComparison.OrdinalIgnoreCase) ? Global : null;
            if (code == null) { error = new ArgumentException("Domain name " + name + " is not valid."); return null; }

            error = null;
            return code;
        }
    }
    /// <summary>
    /// Agent connection states, one letter each.
    /// </summary>
    [DbDataDomain]
    public static class AgentConnectionStatusCode
    {
        public const string Active = "A";
        public const string Disconnected = "D";
        public const string Rejected = "R";

        private static readonly ReadOnlyCollection<string> values = new([Active, Disconnected, Rejected]);

        public static IEnumerable<string> GetValues()
        {
            return values;
        }
        public static string[] ToArray()
        {
            return values.ToArray();
        }
        public static string GetName(string code)
        {
            switch (code)
            {
                case "A": return "Active";
                case "D": return "Disconnected";
                case "R": return "Rejected";
                default: throw new ArgumentOutOfRangeException(nameof(code));
            }
        }
        public static void Validate(string code)
        {
            GetName(code);
        }
        public static string? TryParseName(string name)
        {
            return TryParseName(name, out _);
        }
        public static string ParseName(string name)
        {
            return TryParseName(name, out var ex) ?? throw ex;
        }

        private static string? TryParseName(string name, out Exception? error)
        {
            if (string.IsNullOrEmpty(name)) { error = new ArgumentNullException(nameof(name)); return null; }

            // "disconnected" gives "D". The letter codes themselves are not accepted as names.
            var code = name.Equals("Active", StringComparison.OrdinalIgnoreCase) ? Active : name.Equals("Disconnected", StringComparison.OrdinalIgnoreCase) ? Disconnected : name.Equals("Rejected", StringComparison.OrdinalIgnoreCase) ? Rejected : null;
            if (code == null) { error = new ArgumentException("Domain name " + name + " is not valid."); return null; }

            error = null;
            return code;
        }
    }
    /// <summary>
    /// The roles a cluster node can have: "W" web or "S" service.
    /// </summary>
    [DbDataDomain]
    public static class ClusterNodeTypes
    {
        public const string Web = "W";
        public const string Service = "S";

        private static readonly ReadOnlyCollection<string> values = new([Web, Service]);

        public static IEnumerable<string> GetValues()
        {
            return values;
        }
        public static string[] ToArray()
        {
            return values.ToArray();
        }
        public static string GetName(string code)
        {
            switch (code)
            {
                case "W": return "Web";
                case "S": return "Service";
                default: throw new ArgumentOutOfRangeException(nameof(code));
            }
        }
        public static void Validate(string code)
        {
            GetName(code);
        }
        public static string? TryParseName(string name)
        {
            return TryParseName(name, out _);
        }
        public static string ParseName(string name)
        {
            return TryParseName(name, out var ex) ?? throw ex;
        }

        private static string? TryParseName(string name, out Exception? error)
        {
            if (string.IsNullOrEmpty(name)) { error = new ArgumentNullException(nameof(name)); return null; }

            // "service" gives "S", and "Services" gives null.
            var code = name.Equals("Web", StringComparison.OrdinalIgnoreCase) ? Web : name.Equals("Service", StringComparison.OrdinalIgnoreCase) ? Service : null;
            if (code == null) { error = new ArgumentException("Domain name " + name + " is not valid."); return null; }

            error = null;
            return code;
        }
    }

    /// <summary>
    /// Has no value list and no name methods. It only converts secure resource codes to and from
    /// CLR types and the SecureResourceType enum.
    /// </summary>
    public static class SecureResourceTypeCode
    {
        public const string General = "G";
        public const string IssueTrackerProject = "I";
        public const string GitRepository = "R";
        public const string CIProject = "C";
        public const string DockerRepository = "D";

        /// <summary>
        /// Tests the given type against each base type in order and takes the first one it can be
        /// assigned to. The general SecureResource check comes last, so a type assignable to
        /// GitRepository gets "R" rather than "G".
        /// </summary>
        public static string FromType(Type typ)
        {
            string code =
                typ.IsAssignableTo(typeof(GitRepository)) ? SecureResourceTypeCode.GitRepository :
                typ.IsAssignableTo(typeof(IssueTrackerProject)) ? SecureResourceTypeCode.IssueTrackerProject :
                typ.IsAssignableTo(typeof(Privobex.Extensibility.CIServers.CIProject)) ? SecureResourceTypeCode.CIProject :
                typ.IsAssignableTo(typeof(DockerRepository)) ? SecureResourceTypeCode.DockerRepository :
                typ.IsAssignableTo(typeof(Privobex.Extensibility.SecureResources.SecureResource)) ? SecureResourceTypeCode.General :
                null;

            // A type assignable to none of the five throws ArgumentOutOfRangeException.
            return code ?? throw new ArgumentOutOfRangeException(nameof(typ));
        }

        /// <summary>
        /// The inverse of ToEnum for the five enum members. Any other enum value throws.
        /// </summary>
        public static string FromEnum(SecureResourceType type)
        {
            switch (type)
            {
                case SecureResourceType.CIProject: return "C";
                case SecureResourceType.DockerRepository: return "D";
                case SecureResourceType.General: return "G";
                case SecureResourceType.GitRepository: return "R";
                case SecureResourceType.IssueTrackerProject: return "I";
                default:
                    throw new ArgumentOutOfRangeException(nameof(type));
            }
        }

        /// <summary>
        /// Matches the letters exactly, so "c" throws while "C" gives CIProject.
        /// </summary>
        public static SecureResourceType ToEnum(string code)
        {
            switch (code)
            {
                case "C": return SecureResourceType.CIProject;
                case "D": return SecureResourceType.DockerRepository;
                case "G": return SecureResourceType.General;
                case "R": return SecureResourceType.GitRepository;
                case "I": return SecureResourceType.IssueTrackerProject;
                default:
                    throw new ArgumentOutOfRangeException(nameof(code));
            }
        }
    }

    /// <summary>
    /// Which candidate releases a build schedule builds: "A" every one, "N" only the newest and
    /// "O" only the oldest (by release sequence).
    /// </summary>
    [DbDataDomain]
    public static class BuildScheduleReleaseTypeFilter
    {
        public const string All = "A";
        public const string Newest = "N";
        public const string Oldest = "O";

        /// <summary>
        /// Lists A, N, O in declaration order.
        /// </summary>
        private static readonly ReadOnlyCollection<string> values = new([All, Newest, Oldest]);

        public static IEnumerable<string> GetValues()
        {
            return values;
        }
        public static string[] ToArray()
        {
            return values.ToArray();
        }
        public static string GetName(string code)
        {
            switch (code)
            {
                // "N" here means Newest, not the "N" of other domains.
                case "A": return "All";
                case "N": return "Newest";
                case "O": return "Oldest";
                default: throw new ArgumentOutOfRangeException(nameof(code));
            }
        }
        public static void Validate(string code)
        {
            GetName(code);
        }
        public static string? TryParseName(string name)
        {
            return TryParseName(name, out _);
        }
        public static string ParseName(string name)
        {
            return TryParseName(name, out var ex) ?? throw ex;
        }

        private static string? TryParseName(string name, out Exception? error)
        {
            if (string.IsNullOrEmpty(name)) { error = new ArgumentNullException(nameof(name)); return null; }

            // "newest" gives "N", and "oldest" gives "O".
            var code = name.Equals("All", StringComparison.OrdinalIgnoreCase) ? All : name.Equals("Newest", StringComparison.OrdinalIgnoreCase) ? Newest : name.Equals("Oldest", StringComparison.OrdinalIgnoreCase) ? Oldest : null;
            if (code == null) { error = new ArgumentException("Domain name " + name + " is not valid."); return null; }

            error = null;
            return code;
        }
    }

    /// <summary>
    /// The kind of a deployable of the older application model, given when one is created.
    /// </summary>
    [DbDataDomain]
    public static class DeployableTypes
    {
        /// <summary>
        /// The only deployable kind defined, so "O" is the only code accepted.
        /// </summary>
        public const string Other = "O";

        /// <summary>
        /// Holds just the one code. There is no GetValues here, so ToArray is the only way to read
        /// it.
        /// </summary>
        private static readonly ReadOnlyCollection<string> values = new([Other]);

        public static string[] ToArray()
        {
            return values.ToArray();
        }
        /// <summary>
        /// GetName("O") gives "Other". Every other input, null included, throws
        /// ArgumentOutOfRangeException.
        /// </summary>
        public static string GetName(string code)
        {
            switch (code)
            {
                case "O": return "Other";
                default: throw new ArgumentOutOfRangeException(nameof(code));
            }
        }
    }

    /// <summary>
    /// The kind of a provider of the older extensibility model, named after its base class
    /// (<c>Util.Providers.GetProviderTypeCode</c> maps one to the other).
    /// </summary>
    [DbDataDomain]
    public static class ProviderTypes
    {
        /// <summary>
        /// Provider kinds, one letter each.
        /// </summary>
        public const string Database = "D";
        public const string IssueTracking = "I";
        public const string SourceControl = "S";
        /// <summary>
        /// Directory is stored as "U" and displays as "User Directory".
        /// </summary>
        public const string Directory = "U";

        /// <summary>
        /// Lists D, I, S, U. This class has no parse methods, so names cannot be turned back into
        /// codes.
        /// </summary>
        private static readonly ReadOnlyCollection<string> values = new([Database, IssueTracking, SourceControl, Directory]);

        public static string[] ToArray()
        {
            return values.ToArray();
        }
        /// <summary>
        /// "I" gives "Issue Tracking", and "S" gives "Source Control".
        /// </summary>
        public static string GetName(string code)
        {
            switch (code)
            {
                case "D": return "Database";
                case "I": return "Issue Tracking";
                case "S": return "Source Control";
                case "U": return "User Directory";
                default: throw new ArgumentOutOfRangeException(nameof(code));
            }
        }
        /// <summary>
        /// Throws ArgumentOutOfRangeException from GetName for any code other than D, I, S or U.
        /// </summary>
        public static void Validate(string code)
        {
            GetName(code);
        }
    }

    /// <summary>
    /// What a row of Servers is: a server, a group of servers, or a pool servers are taken from.
    /// </summary>
    [DbDataDomain]
    public static class ServerTypeCodes
    {
        /// <summary>
        /// Constants only, with no value list or name lookup. Callers compare against these letters
        /// directly.
        /// </summary>
        public const string Server = "S";
        public const string Group = "G";
        public const string Pool = "P";
    }

    /// <summary>
    /// How a release takes a deployable (ReleaseDeployables.InclusionType_Code): its own, or by
    /// reference to a release of the deployable's application.
    /// </summary>
    [DbDataDomain]
    public static class DeployableInclusionTypes
    {
        /// <summary>
        /// Constants only: "I" for a deployable the release includes and "R" for one it references.
        /// </summary>
        public const string Included = "I";
        public const string Referenced = "R";
    }

    /// <summary>
    /// The scope of a variable declaration: the release, the build, a promotion or an execution in a
    /// pipeline stage.
    /// </summary>
    [DbDataDomain]
    public static class VariableScope
    {
        /// <summary>
        /// The first four scopes are one letter each. The older scopes below them share the same
        /// GetName.
        /// </summary>
        public const string Release = "R";
        public const string Build = "B";
        public const string Promotion = "P";
        public const string Execution = "X";
        // The scopes of the older system variables (VariableDefinitions_Extended.Scope_Code).
        public const string Global = "G";
        /// <summary>
        /// The only code here longer than one character, so a column that holds these codes must
        /// fit at least two characters.
        /// </summary>
        public const string ApplicationGroup = "AG";
        public const string Application = "A";
        public const string Deployable = "D";
        public const string Environment = "E";
        public const string Server = "S";

        /// <summary>
        /// Covers all ten constants, both groups together. There is no value list and no parse
        /// method, and "ag" in lower case throws.
        /// </summary>
        public static string GetName(string code)
        {
            switch (code)
            {
                case Release: return "Release";
                case Build: return "Build";
                case Promotion: return "Promotion";
                case Execution: return "Execution";
                case Global: return "Global";
                case ApplicationGroup: return "Application Group";
                case Application: return "Application";
                case Deployable: return "Deployable";
                case Environment: return "Environment";
                case Server: return "Server";
                default: throw new ArgumentOutOfRangeException(nameof(code));
            }
        }
    }

    /// <summary>How often a change control is performed.</summary>
    public static class ChangeControlPerformanceTypes
    {
        /// <summary>
        /// The only value defined for this domain.
        /// </summary>
        public const string OncePerEnvironment = "E";
    }
}
