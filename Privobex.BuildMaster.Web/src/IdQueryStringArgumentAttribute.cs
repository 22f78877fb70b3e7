/*
 * Converts query-string text to an ApplicationId or a RaftId and back to text. ConvertFromString
 * first requires the text to parse as an int, then wraps it in whichever of the two types the
 * target asks for. ConvertToString reverses this through each type's Id, returning null for null
 * input, for an ApplicationId whose IsNotGlobal is false, and for a RaftId whose Valid is false.
 */
using System;
using Privobex.BuildMaster;
using Privobex.BuildMaster.Rafts;
using Privobex.Web.HttpArgs;

namespace Privobex.BuildMaster.Web
{
    /// <summary>
    /// Converts a query string argument to either an <see cref="ApplicationId"/> or an <see cref="RaftId"/>
    /// </summary>
    public sealed class IdQueryStringArgumentAttribute : QueryStringArgumentAttribute
    {
        protected override object ConvertFromString(Type targetType, string value)
        {
            int id;
            // int.TryParse with default styles allows surrounding whitespace and a leading sign,
            // so " -3" becomes -3, while "abc" or "2147483648" (above int range) ends in the
            // ArgumentException.
            if (!int.TryParse(value, out id))
                throw new ArgumentException("\"" + value + "\" is not an integer.");

            if (targetType == typeof(ApplicationId))
            {
                return new ApplicationId(id);
            }
            else if (targetType == typeof(RaftId))
            {
                return new RaftId(id);
            }
            else
            {
                // Any other target type is rejected even when the text parsed.
                throw new InvalidOperationException("Can only convert to a RaftId or ApplicationId");
            }
        }
        protected override string ConvertToString(object value)
        {
            if (value == null) return null;

            if (value is ApplicationId)
            {
                var typedValue = (ApplicationId)value;
                if (!typedValue.IsNotGlobal) return null;

                return typedValue.Id.ToString();
            }
            else if (value is RaftId)
            {
                var typedValue = (RaftId)value;
                if (!typedValue.Valid) return null;

                return typedValue.Id.ToString();
            }
            else
            {
                // Values of other types throw rather than being written out with ToString.
                throw new InvalidOperationException("Can only convert to a RaftId or ApplicationId");
            }
        }
    }
}
