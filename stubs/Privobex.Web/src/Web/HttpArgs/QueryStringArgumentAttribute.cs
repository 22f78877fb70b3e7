// Replacement for the maker's Privobex.Web library: only the members this product calls.
using System.ComponentModel;
using System.Globalization;

namespace Privobex.Web.HttpArgs
{
    /// <summary>
    /// Binds a handler's property to the query-string (or form) value of the same name; a required one that is
    /// missing fails the request. Derived attributes change how values are read and written.
    /// </summary>
    [AttributeUsage(AttributeTargets.Property, AllowMultiple = false, Inherited = true)]
    public class QueryStringArgumentAttribute : Attribute
    {
        public QueryStringArgumentAttribute()
        {
        }

        public QueryStringArgumentAttribute(bool isOptional)
        {
            this.IsOptional = isOptional;
        }

        public bool IsOptional { get; set; }
        /// <summary>The argument's name in the URL; the property's name when not set.</summary>
        public string Name { get; set; }

        protected virtual object ConvertFromString(Type targetType, string value)
        {
            var type = Nullable.GetUnderlyingType(targetType) ?? targetType;
            if (type == typeof(string))
                return value;
            if (type == typeof(string[]))
                return value.Split(',');
            if (type.IsEnum)
                return Enum.Parse(type, value, true);
            if (type == typeof(bool))
                return value == "1" || value.Equals("Y", StringComparison.OrdinalIgnoreCase) || value.Equals("on", StringComparison.OrdinalIgnoreCase) || bool.Parse(value);
            var converter = TypeDescriptor.GetConverter(type);
            if (!converter.CanConvertFrom(typeof(string)))
                throw new InvalidOperationException("Cannot convert a query-string value to " + type.FullName + ".");
            return converter.ConvertFromInvariantString(value);
        }

        protected virtual string ConvertToString(object value)
        {
            switch (value)
            {
                case null:
                    return null;
                case bool b:
                    return b ? "true" : "false";
                case string[] a:
                    return string.Join(",", a);
                case IFormattable f:
                    return f.ToString(null, CultureInfo.InvariantCulture);
                default:
                    return value.ToString();
            }
        }

        internal object ReadValue(Type targetType, string value) => this.ConvertFromString(targetType, value);
        internal string WriteValue(object value) => this.ConvertToString(value);
    }
}
