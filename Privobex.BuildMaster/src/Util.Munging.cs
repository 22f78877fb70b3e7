using System.Reflection;
using Privobex.Extensibility;

namespace Privobex.BuildMaster
{
    public static partial class Util
    {
        /// <summary>
        /// Creates components of the older model from their type names and a settings object.
        /// </summary>
        public static class Munging
        {
            /// <summary>
            /// Creates an instance of the type named "Full.Type.Name,AssemblyName" (found among the loaded
            /// extensions too) and sets each of its public properties that <paramref name="properties"/>
            /// has a property of the same name for (an anonymous object, say) to that value.
            /// </summary>
            public static object MungeInstance(string typeName, object properties)
            {
                var type = PrivobexExtensionsManager.GetPossiblyExtensibleType(typeName);
                var instance = Activator.CreateInstance(type);
                if (properties == null)
                    return instance;

                foreach (var source in properties.GetType().GetProperties(BindingFlags.Public | BindingFlags.Instance))
                {
                    var target = type.GetProperty(source.Name, BindingFlags.Public | BindingFlags.Instance)
                        ?? throw new ArgumentException($"{type.FullName} has no property named {source.Name}.", nameof(properties));
                    target.SetValue(instance, source.GetValue(properties));
                }

                return instance;
            }
        }
    }
}
