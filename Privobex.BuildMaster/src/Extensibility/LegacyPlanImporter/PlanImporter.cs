using Privobex.Diagnostics;

namespace Privobex.BuildMaster.Extensibility.LegacyPlanImporter
{
    /// <summary>
    /// Converts a legacy deployment plan (its action groups and actions) to OtterScript, as the
    /// convert page shows it and saves it as a new plan.
    /// </summary>
    public static class PlanImporter
    {
        public static ImportedPlan ImportPlan(int planId) => new(Privobex.BuildMaster.PlanImporter.ImportPlan(planId).ToString(), []);
    }

    /// <summary>
    /// The OtterScript of a converted plan and the messages the conversion logged.
    /// </summary>
    public sealed class ImportedPlan(string script, IReadOnlyList<ImportedPlan.LogEntry> log)
    {
        public string Script { get; } = script;
        public IReadOnlyList<LogEntry> Log { get; } = log;

        public sealed record LogEntry(MessageLevel Level, string Message);
    }
}
