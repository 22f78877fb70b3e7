// Replacement for the maker's core library: only the members this product calls.
namespace Privobex;

/// <summary>Questions asked of a type about the interfaces and generic bases it has.</summary>
public static class ReflectionExtensions
{
    /// <summary>The type's attribute of type <typeparamref name="TAttribute"/> (inherited ones included), or null when it has none.</summary>
    public static TAttribute GetCustomAttribute<TAttribute>(Type type) where TAttribute : Attribute
    {
        if (type == null)
            throw new ArgumentNullException(nameof(type));
        return (TAttribute)Attribute.GetCustomAttribute(type, typeof(TAttribute), true);
    }

    /// <summary>True when the type is, or implements, the interface; an open generic interface matches any of its constructions.</summary>
    public static bool ImplementsInterface(this Type type, Type interfaceType)
    {
        if (type == null)
            throw new ArgumentNullException(nameof(type));
        if (interfaceType == null)
            throw new ArgumentNullException(nameof(interfaceType));
        if (!interfaceType.IsGenericTypeDefinition)
            return interfaceType.IsAssignableFrom(type);
        return (type.IsInterface ? new[] { type } : Type.EmptyTypes).Concat(type.GetInterfaces())
            .Any(i => i.IsGenericType && i.GetGenericTypeDefinition() == interfaceType);
    }

    /// <summary>
    /// The type arguments with which the type derives from, or implements, the open generic
    /// <paramref name="ancestor"/> (a class or an interface); an empty array when it does neither.
    /// </summary>
    public static Type[] GetGenericArgumentsFromAncestor(this Type type, Type ancestor)
    {
        if (type == null)
            throw new ArgumentNullException(nameof(type));
        if (ancestor == null)
            throw new ArgumentNullException(nameof(ancestor));
        if (!ancestor.IsGenericTypeDefinition)
            throw new ArgumentException("The ancestor must be an open generic type.", nameof(ancestor));
        if (ancestor.IsInterface)
        {
            var found = (type.IsInterface ? new[] { type } : Type.EmptyTypes).Concat(type.GetInterfaces())
                .FirstOrDefault(i => i.IsGenericType && i.GetGenericTypeDefinition() == ancestor);
            return found?.GetGenericArguments() ?? Type.EmptyTypes;
        }
        for (var t = type; t != null; t = t.BaseType)
        {
            if (t.IsGenericType && t.GetGenericTypeDefinition() == ancestor)
                return t.GetGenericArguments();
        }
        return Type.EmptyTypes;
    }

    /// <summary>The type itself, then each of its base classes in turn, up to <see cref="object"/>.</summary>
    public static IEnumerable<Type> GetBaseTypes(this Type type)
    {
        if (type == null)
            throw new ArgumentNullException(nameof(type));
        for (var t = type; t != null; t = t.BaseType)
            yield return t;
    }

    /// <summary>Pushes <paramref name="value"/> with the shortest ldc.i4 form.</summary>
    public static void EmitLoadInt32(this System.Reflection.Emit.ILGenerator il, int value)
    {
        var op = value switch
        {
            -1 => System.Reflection.Emit.OpCodes.Ldc_I4_M1,
            0 => System.Reflection.Emit.OpCodes.Ldc_I4_0,
            1 => System.Reflection.Emit.OpCodes.Ldc_I4_1,
            2 => System.Reflection.Emit.OpCodes.Ldc_I4_2,
            3 => System.Reflection.Emit.OpCodes.Ldc_I4_3,
            4 => System.Reflection.Emit.OpCodes.Ldc_I4_4,
            5 => System.Reflection.Emit.OpCodes.Ldc_I4_5,
            6 => System.Reflection.Emit.OpCodes.Ldc_I4_6,
            7 => System.Reflection.Emit.OpCodes.Ldc_I4_7,
            8 => System.Reflection.Emit.OpCodes.Ldc_I4_8,
            _ => default(System.Reflection.Emit.OpCode?)
        };
        if (op != null)
            il.Emit(op.Value);
        else if (value >= sbyte.MinValue && value <= sbyte.MaxValue)
            il.Emit(System.Reflection.Emit.OpCodes.Ldc_I4_S, (sbyte)value);
        else
            il.Emit(System.Reflection.Emit.OpCodes.Ldc_I4, value);
    }
}
