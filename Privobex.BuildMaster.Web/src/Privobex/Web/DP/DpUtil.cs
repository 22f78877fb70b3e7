using System;
using System.Collections.Generic;
using static Privobex.PrivobexLib.Util;

namespace Privobex.Web.DP
{
    /// <summary>
    /// A simple utility class, mostly used for converting validators into the correct format.
    /// </summary>
    public static class DpUtil
    {
        /// <summary>
        /// A custom Json Serializer helper, gets a Json valid string representation of a DpValidator.
        /// </summary>
        /// <param name="validator">Validator to represent.</param>
        /// <param name="propertyType">
        /// For some validation operations, the property type is important. I.e. when doing casting to non-string types in AJAX validation,
        /// we need to represent the type to the JavaScript.
        /// </param>
        public static string GetJsonDpValidator(IDpValidator validator = null, Type propertyType = null)
        {
            return JavaScript.ToJson(DpUtil.GetJsonDpValidatorProps(validator, propertyType));
        }

        /// <summary>
        /// Returns a dictionary of props safe to pass to a JSON serializer for DP validators. Used in <see cref="GetJsonDpValidator"/>.
        /// </summary>
        public static Dictionary<string, object> GetJsonDpValidatorProps(IDpValidator validator = null, Type propertyType = null)
        {
            // Type codes: 1 is int, 2 is float or decimal, 3 is DateTime, 4 is a non-nullable
            // bool, and anything else writes no Type. double and long fall into that last group.
            var list = new Dictionary<string, object>();
            if (propertyType != null)
            {
                var type = 0;
                if (propertyType == typeof(int) || propertyType == typeof(int?))
                {
                    type = 1;
                }
                else if (propertyType == typeof(float) || propertyType == typeof(float?) || propertyType == typeof(decimal) || propertyType == typeof(decimal?))
                {
                    type = 2;
                }
                else if (propertyType == typeof(DateTime) || propertyType == typeof(DateTime?))
                {
                    type = 3;
                }
                else if (propertyType == typeof(bool))
                {
                    type = 4;
                }

                if (type != 0)
                {
                    list["Type"] = type;
                }
            }
            if (validator != null)
            {
                // Only truthy or non-empty settings are written, so an absent key means the
                // default.
                if (validator.Required)
                {
                    list["Required"] = validator.Required;
                }
                if (validator.MaximumLength > 0)
                {
                    list["MaximumLength"] = validator.MaximumLength;
                }
                if (validator.ServerValidatorType != null)
                {
                    // Tells the client to call back with the "validate" post type, where the
                    // validator type is resolved again from the attribute.
                    list["ServerValidate"] = true;
                }
                if (!string.IsNullOrWhiteSpace(validator.Pattern))
                {
                    list["Pattern"] = validator.Pattern;
                }
                if (!string.IsNullOrWhiteSpace(validator.DefaultText))
                {
                    list["DefaultText"] = validator.DefaultText;
                }
            }

            return list;
        }
    }
}
