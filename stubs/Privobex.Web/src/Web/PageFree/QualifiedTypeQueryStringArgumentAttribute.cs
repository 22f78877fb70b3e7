// Replacement for the maker's Privobex.Web library: only the members this product calls.
using Privobex.Web.HttpArgs;

namespace Privobex.Web.PageFree
{
    /// <summary>A type argument, written as its full name and assembly ("Namespace.Type,Assembly").</summary>
    [AttributeUsage(AttributeTargets.Property, AllowMultiple = false, Inherited = true)]
    public sealed class QualifiedTypeQueryStringArgumentAttribute : QueryStringArgumentAttribute
    {
        protected override object ConvertFromString(Type targetType, string value)
        {
            var parts = value.Split(new[] { ',' }, 2);
            var typeName = parts[0].Trim();
            var assemblyName = parts.Length > 1 ? parts[1].Trim() : null;
            var type = AppDomain.CurrentDomain.GetAssemblies()
                .Where(a => assemblyName == null || string.Equals(a.GetName().Name, assemblyName, StringComparison.OrdinalIgnoreCase))
                .Select(a => a.GetType(typeName, false))
                .FirstOrDefault(t => t != null);
            return type ?? throw new ArgumentException("Unknown type: " + value);
        }

        protected override string ConvertToString(object value) => value is Type t ? t.FullName + "," + t.Assembly.GetName().Name : null;
    }
}
