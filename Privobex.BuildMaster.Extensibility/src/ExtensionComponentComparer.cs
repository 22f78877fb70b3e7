/*
 * Compares extension components by the full name of their component type, using ordinal,
 * case-sensitive comparison, so components wrapping identically named types from different
 * assemblies count as equal.
 */
using System;
using System.Collections.Generic;
using Privobex.BuildMaster.Extensibility;

namespace Privobex.BuildMaster.Extensibility
{
    public abstract class ExtensionComponentComparer : IEqualityComparer<ExtensionComponent>
    {
        /// <summary>
        /// Shared instance; the nested class is its implementation.
        /// </summary>
        public static readonly IEqualityComparer<ExtensionComponent> ComponentTypeNameOrdinal = new ComponentTypeNameOrdinalComparer();

        private sealed class ComponentTypeNameOrdinalComparer : ExtensionComponentComparer
        {
            public override bool Equals(ExtensionComponent x, ExtensionComponent y)
            {
                return ExtensionComponentComparer.InternalEquals(x, y);
            }

            public override int GetHashCode(ExtensionComponent obj)
            {
                // obj must not be null; the hash comes from the same name that Equals compares, so
                // equal components hash alike.
                return obj.ComponentTypeName.GetHashCode();
            }
        }

        public abstract bool Equals(ExtensionComponent x, ExtensionComponent y);
        public abstract int GetHashCode(ExtensionComponent obj);
        private static bool InternalEquals(ExtensionComponent x, ExtensionComponent y)
        {
            // The reference check makes two nulls equal; a single null is never equal to a
            // component.
            if (object.ReferenceEquals(x, y))
                return true;

            if (x == null || y == null)
                return false;

            return string.Equals(x.ComponentTypeName, y.ComponentTypeName, StringComparison.Ordinal);
        }
    }
}
