// Replacement for the maker's Privobex.ExecutionEngine library: only the members this product calls.
using System;

namespace Privobex.ExecutionEngine.Collections
{
    /// <summary>On a TimeSpan property: the unit in which a plan gives its number (without it, seconds).</summary>
    [AttributeUsage(AttributeTargets.Property)]
    public sealed class TimeSpanUnitAttribute : Attribute
    {
        public TimeSpanUnitAttribute(TimeSpanUnit unit)
        {
            this.Unit = unit;
        }

        public TimeSpanUnit Unit { get; }

        public TimeSpan GetTimeSpan(double value)
        {
            switch (this.Unit)
            {
                case TimeSpanUnit.Milliseconds:
                    return TimeSpan.FromMilliseconds(value);
                case TimeSpanUnit.Minutes:
                    return TimeSpan.FromMinutes(value);
                case TimeSpanUnit.Hours:
                    return TimeSpan.FromHours(value);
                case TimeSpanUnit.Days:
                    return TimeSpan.FromDays(value);
                default:
                    return TimeSpan.FromSeconds(value);
            }
        }
    }
}
