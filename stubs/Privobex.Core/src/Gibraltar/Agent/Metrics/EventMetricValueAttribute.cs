// Replacement for the Loupe agent library (Gibraltar.Agent) the maker's diagnostics use: only the members this product calls.
namespace Gibraltar.Agent.Metrics;

/// <summary>Marks a property of an event metric class as one field of each event.</summary>
[AttributeUsage(AttributeTargets.Property | AttributeTargets.Field | AttributeTargets.Method, Inherited = true)]
public sealed class EventMetricValueAttribute(string name, SummaryFunction summaryFunction, string unitCaption) : Attribute
{
    public string Name { get; } = name;
    public SummaryFunction SummaryFunction { get; } = summaryFunction;
    public string UnitCaption { get; } = unitCaption;
    public string Caption { get; set; }
    public string Description { get; set; }
}
