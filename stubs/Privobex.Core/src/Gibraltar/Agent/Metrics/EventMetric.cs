// Replacement for the Loupe agent library (Gibraltar.Agent) the maker's diagnostics use: only the members this product calls.
using System.Diagnostics;
using System.Reflection;
using System.Text;

namespace Gibraltar.Agent.Metrics;

/// <summary>Writes events of the metrics that classes marked with <see cref="EventMetricAttribute"/> describe.</summary>
public static class EventMetric
{
    /// <summary>
    /// Writes one event: the metric's name and each [EventMetricValue] member's value, as one line
    /// to the process's trace listeners.
    /// </summary>
    public static void Write(object metricData)
    {
        if (metricData == null)
            throw new ArgumentNullException(nameof(metricData));

        var type = metricData.GetType();
        var metric = type.GetCustomAttribute<EventMetricAttribute>() ?? throw new ArgumentException(type.FullName + " is not an event metric.", nameof(metricData));
        var line = new StringBuilder(metric.MetricsSystem).Append('.').Append(metric.CategoryName).Append('.').Append(metric.CounterName);
        foreach (var property in type.GetProperties(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic))
        {
            var value = property.GetCustomAttribute<EventMetricValueAttribute>();
            if (value != null)
                line.Append(' ').Append(value.Name).Append('=').Append(property.GetValue(metricData));
        }

        Trace.WriteLine(line.ToString(), "Metric");
    }
}
