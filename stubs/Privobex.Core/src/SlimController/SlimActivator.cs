// Replacement for the maker's core library: only the members this product calls.
using System.Linq.Expressions;

namespace Privobex.SlimController;

/// <summary>Creates instances through a compiled constructor call (public or not) instead of reflection on every call.</summary>
public static class SlimActivator
{
    public static T CreateInstance<T>() => Factory<T>.Create();

    /// <summary>A new instance of a type known only at run time, through its parameterless constructor (public or not).</summary>
    public static object CreateInstance(Type type) => Activator.CreateInstance(type ?? throw new ArgumentNullException(nameof(type)), true);

    private static class Factory<T>
    {
        public static readonly Func<T> Create = Build();

        private static Func<T> Build()
        {
            var type = typeof(T);
            if (type.IsValueType)
                return () => default;
            var ctor = type.GetConstructor(System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.NonPublic, null, Type.EmptyTypes, null)
                ?? throw new MissingMethodException(type.FullName + " has no parameterless constructor.");
            return Expression.Lambda<Func<T>>(Expression.New(ctor)).Compile();
        }
    }
}
