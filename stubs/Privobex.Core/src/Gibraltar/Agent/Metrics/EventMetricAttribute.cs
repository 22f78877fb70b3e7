// Replacement for the Loupe agent library (Gibraltar.Agent) the maker's diagnostics use: only the members this product calls.
namespace Gibraltar.Agent.Metrics;

/// <summary>Marks a class whose instances are written as events of the metric named by system, category and counter.</summary>
[AttributeUsage(AttributeTargets.Class | AttributeTargets.Struct | AttributeTargets.Interface, Inherited = false)]
public sealed class EventMetricAttribute(string metricsSystem, string categoryName, string counterName) : Attribute
{
    public string MetricsSystem { get; } = metricsSystem;
    public string CategoryName { get; } = categoryName;
    public string CounterName { get; } = counterName;
}
