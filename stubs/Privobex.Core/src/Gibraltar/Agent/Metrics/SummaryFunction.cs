// Replacement for the Loupe agent library (Gibraltar.Agent) the maker's diagnostics use: only the members this product calls.
namespace Gibraltar.Agent.Metrics;

/// <summary>How the values of one field of an event metric are summed up.</summary>
public enum SummaryFunction
{
    Average,
    Sum,
    RunningAverage,
    RunningSum,
    Count
}
