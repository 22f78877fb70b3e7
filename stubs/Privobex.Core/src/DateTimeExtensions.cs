// Replacement for the maker's core library: only the members this product calls.
namespace Privobex;

public static class DateTimeExtensions
{
    /// <summary>The same clock reading marked with <paramref name="kind"/> (no conversion).</summary>
    public static DateTime SetKind(this DateTime value, DateTimeKind kind) => DateTime.SpecifyKind(value, kind);
}
