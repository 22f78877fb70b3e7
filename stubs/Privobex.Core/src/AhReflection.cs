// Replacement for the maker's core library: only the members this product calls.
namespace Privobex;

/// <summary>Reflection helpers.</summary>
public static class AhReflection
{
    /// <summary>The type's attribute of type <typeparamref name="TAttribute"/> (inherited ones included), or null when it has none.</summary>
    public static TAttribute GetCustomAttribute<TAttribute>(Type type) where TAttribute : Attribute
    {
        if (type == null)
            throw new ArgumentNullException(nameof(type));
        return (TAttribute)Attribute.GetCustomAttribute(type, typeof(TAttribute), true);
    }
}
