using System.ComponentModel;
using System.Globalization;
using System.Reflection;

namespace Privobex.BuildMaster;

/// <summary>
/// Every setting of <see cref="BuildMasterConfig"/>: the public static read/write properties of its
/// nested classes, named "Class.Property" as they are stored.
/// </summary>
public static class AllSettings
{
    private static readonly Lazy<Setting[]> settings = new(Load);

    public static IEnumerable<Setting> GetAllSettings() => settings.Value;
    /// <summary>The setting with that name (without case), or null.</summary>
    public static Setting? GetSetting(string name) => settings.Value.FirstOrDefault(s => string.Equals(s.Name, name, StringComparison.OrdinalIgnoreCase));

    private static Setting[] Load()
    {
        return typeof(BuildMasterConfig).GetNestedTypes(BindingFlags.Public)
            .SelectMany(t => t.GetProperties(BindingFlags.Public | BindingFlags.Static).Select(p => new Setting(t.Name, p)))
            .Where(s => s.Property.CanRead && s.Property.CanWrite && s.Property.GetIndexParameters().Length == 0)
            .ToArray();
    }

    public sealed class Setting
    {
        internal Setting(string scope, PropertyInfo property)
        {
            this.Scope = scope;
            this.Property = property;
        }

        public string Scope { get; }
        public PropertyInfo Property { get; }
        public string Name => this.Scope + "." + this.Property.Name;
        public string? Description => this.Property.GetCustomAttribute<DescriptionAttribute>()?.Description;
        public object? DefaultValue => this.Property.GetCustomAttribute<DefaultValueAttribute>()?.Value;
        public bool Undisclosed => this.Property.IsDefined(typeof(UndisclosedAttribute));

        /// <summary>The current value; a value set is converted to the setting's type (text, numbers and Booleans as given, time spans as shown).</summary>
        public object? Value
        {
            get => this.Property.GetValue(null);
            set => this.Property.SetValue(null, Convert(value, this.Property.PropertyType));
        }

        public object ToModel() => new
        {
            name = this.Name,
            scope = this.Scope,
            property = this.Property.Name,
            type = (Nullable.GetUnderlyingType(this.Property.PropertyType) ?? this.Property.PropertyType).Name,
            description = this.Description,
            defaultValue = this.DefaultValue,
            undisclosed = this.Undisclosed,
            value = this.Value
        };

        private static object? Convert(object? value, Type type)
        {
            var target = Nullable.GetUnderlyingType(type) ?? type;
            if (value == null || (value is string s && string.IsNullOrEmpty(s) && target != typeof(string)))
                return type.IsValueType && Nullable.GetUnderlyingType(type) == null ? Activator.CreateInstance(type) : null;
            if (target.IsInstanceOfType(value))
                return value;
            if (target.IsEnum)
                return Enum.Parse(target, value.ToString(), true);
            if (target == typeof(string[]))
                return value.ToString().Split(',').Select(v => v.Trim()).Where(v => v.Length > 0).ToArray();
            if (target == typeof(TimeSpan))
                return TimeSpan.Parse(value.ToString(), CultureInfo.InvariantCulture);
            return System.Convert.ChangeType(value.ToString(), target, CultureInfo.InvariantCulture);
        }
    }
}
