/*
 * Describes one parameter of a DB method for the API: its name, type, default value and whether it
 * is an output.
 */
using System;
using System.Reflection;
using Privobex.Data;

namespace Privobex.Common.WebApplication.SimpleHandlers.Api
{
    internal sealed class ApiMethodParameterInfo
    {
        public ApiMethodParameterInfo(ParameterInfo p, bool isOut = false)
        {
            this.Name = p.Name;
            this.Type = p.ParameterType;

            this.HasDefaultValue = p.HasDefaultValue;
            if (p.HasDefaultValue)
                this.DefaultValue = p.DefaultValue;

            this.IsOut = isOut;
        }

        public string Name { get; }
        public Type Type { get; }
        /// <summary>
        /// YNIndicator, nullable or not, is presented as string; every other type is returned
        /// unchanged, including any Nullable wrapper.
        /// </summary>
        public Type SoapType
        {
            get
            {
                var underlying = Nullable.GetUnderlyingType(Type) ?? Type;
                if (underlying == typeof(YNIndicator))
                    return typeof(string);

                return Type;
            }
        }
        public object DefaultValue { get; }
        public bool HasDefaultValue { get; }
        public bool IsOut { get; }

        /// <summary>
        /// Strips Nullable before taking the name, so int? shows as Int32.
        /// </summary>
        public string FriendlyTypeName
        {
            get
            {
                var underlying = Nullable.GetUnderlyingType(this.Type) ?? this.Type;
                return underlying.Name;
            }
        }
    }
}
