/*
 * Captures a reflected method parameter as an immutable description: its name, its type with
 * VarBinaryInput shown as byte[], its default value and its out flag, plus SOAP and display type
 * names derived from that type.
 */
using System;
using System.Reflection;
using Privobex.Data;

namespace Privobex.BuildMaster.Web.WebApplication.SimpleHandlers.Api
{
    internal sealed class ApiMethodParameterInfo
    {
        public ApiMethodParameterInfo(ParameterInfo p, bool isOut = false)
        {
            this.Name = p.Name;
            this.Type = p.ParameterType == typeof(VarBinaryInput) ? typeof(byte[]) : p.ParameterType; // binary arguments come as base64, as byte[]
            this.HasDefaultValue = p.HasDefaultValue;
            if (p.HasDefaultValue)
                this.DefaultValue = p.DefaultValue;
            this.IsOut = isOut;
        }

        public string Name { get; }
        public Type Type { get; }
        /// <summary>
        /// Nullable is unwrapped first, so both YNIndicator and YNIndicator? map to string; any
        /// other type passes through unchanged, including its nullable wrapper.
        /// </summary>
        public Type SoapType => (Nullable.GetUnderlyingType(this.Type) ?? this.Type) == typeof(YNIndicator) ? typeof(string) : this.Type;
        public object DefaultValue { get; }
        public bool HasDefaultValue { get; }
        public bool IsOut { get; }

        public string FriendlyTypeName => (Nullable.GetUnderlyingType(this.Type) ?? this.Type).Name;
    }
}
