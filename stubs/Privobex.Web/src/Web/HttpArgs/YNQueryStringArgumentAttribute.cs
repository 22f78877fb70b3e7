// Replacement for the maker's Privobex.Web library: only the members this product calls.
namespace Privobex.Web.HttpArgs
{
    /// <summary>A yes/no argument written as Y or N.</summary>
    [AttributeUsage(AttributeTargets.Property, AllowMultiple = false, Inherited = true)]
    public sealed class YNQueryStringArgumentAttribute : QueryStringArgumentAttribute
    {
        protected override object ConvertFromString(Type targetType, string value)
        {
            if (value.Equals("Y", StringComparison.OrdinalIgnoreCase))
                return true;
            if (value.Equals("N", StringComparison.OrdinalIgnoreCase))
                return false;
            throw new ArgumentException("\"" + value + "\" is not Y or N.");
        }

        protected override string ConvertToString(object value) => value is bool b ? (b ? "Y" : "N") : null;
    }
}
