// Replacement for the maker's data library: only the members this product calls.
using System.Globalization;
using System.Reflection;

namespace Privobex.Data;

/// <summary>
/// Maps the current row of a reader onto a row type by column name: public settable properties
/// or fields of the same name (case-insensitive), or else the parameters of its constructor.
/// </summary>
internal sealed class RowMapper<T>
{
    private static readonly bool IsScalar = IsScalarType(typeof(T));
    private readonly Action<object, object>[] setters;
    private readonly Type[] targetTypes;
    private readonly ConstructorInfo ctor;
    private readonly int[] ctorColumns;

    public RowMapper(IGenericDbReader reader)
    {
        if (IsScalar)
            return;

        var type = typeof(T);
        var columns = Enumerable.Range(0, reader.FieldCount).Select(reader.GetName).ToArray();
        this.ctor = type.GetConstructor(Type.EmptyTypes);
        if (this.ctor == null && !type.IsValueType)
        {
            // a row type without a parameterless constructor takes its columns as constructor arguments
            this.ctor = type.GetConstructors()
                .Where(c => c.GetParameters().All(p => columns.Contains(p.Name, StringComparer.OrdinalIgnoreCase)))
                .OrderByDescending(c => c.GetParameters().Length)
                .FirstOrDefault() ?? throw new InvalidOperationException($"{type.FullName} has no constructor that matches the columns returned.");
            this.ctorColumns = this.ctor.GetParameters()
                .Select(p => Array.FindIndex(columns, c => string.Equals(c, p.Name, StringComparison.OrdinalIgnoreCase)))
                .ToArray();
        }

        this.setters = new Action<object, object>[columns.Length];
        this.targetTypes = new Type[columns.Length];
        for (int i = 0; i < columns.Length; i++)
        {
            if (this.ctorColumns != null && this.ctorColumns.Contains(i))
            {
                this.targetTypes[i] = this.ctor.GetParameters()[Array.IndexOf(this.ctorColumns, i)].ParameterType;
                continue;
            }

            var prop = type.GetProperty(columns[i], BindingFlags.Public | BindingFlags.Instance | BindingFlags.IgnoreCase);
            if (prop != null && prop.CanWrite && prop.GetIndexParameters().Length == 0)
            {
                this.setters[i] = prop.SetValue;
                this.targetTypes[i] = prop.PropertyType;
                continue;
            }

            var field = type.GetField(columns[i], BindingFlags.Public | BindingFlags.Instance | BindingFlags.IgnoreCase);
            if (field != null && !field.IsInitOnly)
            {
                this.setters[i] = field.SetValue;
                this.targetTypes[i] = field.FieldType;
            }
        }
    }

    public T Read(IGenericDbReader reader)
    {
        if (IsScalar)
            return reader.IsDBNull(0) ? default : (T)ConvertValue(reader.GetValue(0), typeof(T));

        object row;
        if (this.ctorColumns != null)
            row = this.ctor.Invoke(this.ctorColumns.Select((c, n) => this.GetColumn(reader, c) ?? DefaultOf(this.targetTypes[c])).ToArray());
        else
            row = this.ctor != null ? this.ctor.Invoke(null) : Activator.CreateInstance(typeof(T));

        for (int i = 0; i < this.setters.Length; i++)
        {
            if (this.setters[i] != null && !reader.IsDBNull(i))
                this.setters[i](row, this.GetColumn(reader, i));
        }

        return (T)row;
    }

    private object GetColumn(IGenericDbReader reader, int i)
    {
        if (reader.IsDBNull(i))
            return null;
        var target = Nullable.GetUnderlyingType(this.targetTypes[i]) ?? this.targetTypes[i];
        if (target == typeof(YNIndicator))
            return reader.GetYNIndicator(i);
        return ConvertValue(reader.GetValue(i), this.targetTypes[i]);
    }

    private static object DefaultOf(Type t) => t.IsValueType ? Activator.CreateInstance(t) : null;

    internal static object ConvertValue(object value, Type targetType)
    {
        if (value == null || value is DBNull)
            return null;

        var target = Nullable.GetUnderlyingType(targetType) ?? targetType;
        if (target.IsInstanceOfType(value))
            return value;
        if (target == typeof(YNIndicator))
            return value is bool yb ? new YNIndicator(yb) : YNIndicator.Parse(Convert.ToString(value, CultureInfo.InvariantCulture));
        if (value is YNIndicator yn)
            return target == typeof(bool) ? (bool)yn : target == typeof(char) ? (char)yn : ConvertValue(yn.ToString(), target);
        if (target == typeof(bool) && value is string ys)
            return (bool)YNIndicator.Parse(ys);
        if (target == typeof(string) && value is bool sb)
            return sb ? "Y" : "N";
        if (target == typeof(char) && value is string cs && cs.Length == 1)
            return cs[0];
        if (target.IsEnum)
            return value is string es ? Enum.Parse(target, es, true) : Enum.ToObject(target, Convert.ChangeType(value, Enum.GetUnderlyingType(target), CultureInfo.InvariantCulture));
        if (target == typeof(DateTimeOffset) && value is DateTime dt)
            return new DateTimeOffset(dt.Kind == DateTimeKind.Unspecified ? DateTime.SpecifyKind(dt, DateTimeKind.Utc) : dt);
        if (target == typeof(DateTime) && value is DateTimeOffset dto)
            return dto.UtcDateTime;
        if (target == typeof(Guid) && value is string gs)
            return Guid.Parse(gs);
        return Convert.ChangeType(value, target, CultureInfo.InvariantCulture);
    }

    private static bool IsScalarType(Type t)
    {
        t = Nullable.GetUnderlyingType(t) ?? t;
        return t.IsPrimitive || t.IsEnum || t == typeof(string) || t == typeof(decimal) || t == typeof(DateTime)
            || t == typeof(DateTimeOffset) || t == typeof(Guid) || t == typeof(byte[]) || t == typeof(YNIndicator);
    }
}
