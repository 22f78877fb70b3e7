// Replacement for the maker's core library: only the members this product calls.
using System.Collections;
using System.Globalization;
using System.Reflection;
using System.Security;
using System.Security.Cryptography;
using System.Xml;
using System.Xml.Linq;

namespace Privobex.Serialization;

/// <summary>
/// Objects to and from persisted-object XML through their [Persistent] properties:
/// <code>
/// &lt;Type.Full.Name Assembly="AssemblyName"&gt;
///   &lt;Properties Scalar="value" Flag="True"&gt;
///     &lt;StringList&gt;&lt;Item&gt;a&lt;/Item&gt;&lt;/StringList&gt;
///     &lt;Nested&gt;&lt;Other.Type Assembly="..."&gt;...&lt;/Other.Type&gt;&lt;/Nested&gt;
///   &lt;/Properties&gt;
/// &lt;/Type.Full.Name&gt;
/// </code>
/// Scalars are attributes of Properties (absent when null), lists of strings and numbers are Item
/// children, persisted objects and lists of them are child elements.
/// </summary>
public static class Persistence
{
    private const string PropertiesElement = "Properties";
    private const string ItemElement = "Item";
    private const string AssemblyAttribute = "Assembly";

    private static byte[] encryptionKey;
    private static PersistenceEncryptionMode encryptionMode;

    /// <summary>Raised before a persisted type name is resolved; a handler may supply the instance.</summary>
    public static event EventHandler<CreatePersistentObjectEventArgs> CreatePersistentObject;

    /// <summary>Raised when a type is written; a handler may change the name it is written under.</summary>
    public static event EventHandler<TranslatePersistentTypeEventArgs> TranslatePersistentType;

    public static void SetEncryptionMode(PersistenceEncryptionMode mode, byte[] key)
    {
        if (mode != PersistenceEncryptionMode.None && (key == null || (key.Length != 16 && key.Length != 24 && key.Length != 32)))
            throw new ArgumentException("The key must be 16, 24 or 32 bytes long.", nameof(key));
        encryptionMode = mode;
        encryptionKey = mode == PersistenceEncryptionMode.None ? null : (byte[])key.Clone();
    }

    #region Properties

    /// <summary>The [Persistent] properties of the type and its base types (base first); non-public ones only when asked.</summary>
    public static IEnumerable<PropertyInfo> GetPersistentProperties(this Type type, bool includePrivates = false)
    {
        if (type == null)
            throw new ArgumentNullException(nameof(type));

        var chain = new List<Type>();
        for (var t = type; t != null && t != typeof(object); t = t.BaseType)
            chain.Insert(0, t);

        var seen = new HashSet<string>(StringComparer.Ordinal);
        var flags = BindingFlags.Instance | BindingFlags.Public | BindingFlags.DeclaredOnly;
        if (includePrivates)
            flags |= BindingFlags.NonPublic;

        var result = new List<PropertyInfo>();
        // Most derived declaration wins for overridden or hidden properties.
        for (int i = chain.Count - 1; i >= 0; i--)
        {
            foreach (var p in chain[i].GetProperties(flags))
            {
                if (p.GetIndexParameters().Length != 0 || !seen.Add(p.Name))
                    continue;
                if (p.GetCustomAttribute<PersistentAttribute>(true) == null && !HasPersistentBase(p))
                    continue;
                result.Add(p);
            }
        }
        return result.OrderBy(p => chain.IndexOf(BaseDeclaringType(p))).ToList();
    }

    private static bool HasPersistentBase(PropertyInfo p)
    {
        var getter = p.GetGetMethod(true);
        if (getter == null || getter.GetBaseDefinition() == getter)
            return false;
        var baseGetter = getter.GetBaseDefinition();
        var baseProp = baseGetter.DeclaringType.GetProperty(p.Name, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly);
        return baseProp?.GetCustomAttribute<PersistentAttribute>() != null;
    }

    private static Type BaseDeclaringType(PropertyInfo p)
    {
        var getter = p.GetGetMethod(true);
        return getter?.GetBaseDefinition().DeclaringType ?? p.DeclaringType;
    }

    #endregion

    #region Writing

    public static string SerializeToPersistedObjectXml(object instance)
    {
        if (instance == null)
            throw new ArgumentNullException(nameof(instance));
        return ToElement(instance).ToString(SaveOptions.DisableFormatting);
    }

    /// <summary>The persisted-object XML as UTF-8 bytes, in base64.</summary>
    public static string SerializeToBase64String(object instance)
    {
        if (instance == null)
            return null;
        return Convert.ToBase64String(PrivobexLib.UTF8Encoding.GetBytes(SerializeToPersistedObjectXml(instance)));
    }

    /// <summary>What <see cref="SerializeToBase64String"/> wrote, read back.</summary>
    public static object DeserializeFromBase64String(string value)
    {
        if (value == null)
            return null;
        return DeserializeFromPersistedObjectXml(PrivobexLib.UTF8Encoding.GetString(Convert.FromBase64String(value)));
    }

    private static XElement ToElement(object instance)
    {
        var type = instance.GetType();
        var e = new TranslatePersistentTypeEventArgs(type, type.FullName, type.Assembly.GetName().Name);
        TranslatePersistentType?.Invoke(null, e);

        var properties = new XElement(PropertiesElement);
        foreach (var p in GetPersistentProperties(type, true))
        {
            if (!p.CanRead)
                continue;
            var attr = p.GetCustomAttribute<PersistentAttribute>(true);
            bool encrypted = attr?.Encrypted == true;
            var value = p.GetValue(instance, null);
            if (value == null)
                continue;

            var propertyType = p.PropertyType;
            if (IsScalar(propertyType))
            {
                var text = FormatScalar(value);
                if (encrypted)
                    text = Encrypt(text);
                properties.SetAttributeValue(p.Name, text);
            }
            else if (IsList(propertyType, out var elementType))
            {
                var listElement = new XElement(p.Name);
                foreach (var item in (IEnumerable)value)
                {
                    if (item == null)
                        continue;
                    if (IsScalar(elementType) || IsScalar(item.GetType()))
                        listElement.Add(new XElement(ItemElement, FormatScalar(item)));
                    else
                        listElement.Add(ToElement(item));
                }
                properties.Add(listElement);
            }
            else
            {
                properties.Add(new XElement(p.Name, ToElement(value)));
            }
        }

        return new XElement(XmlConvert.EncodeLocalName(e.TypeName), new XAttribute(AssemblyAttribute, e.AssemblyName), properties);
    }

    #endregion

    #region Reading

    public static object DeserializeFromPersistedObjectXml(string xml) => DeserializeFromPersistedObjectXml(xml, false);

    /// <summary>
    /// Reads an object back from persisted-object XML. With <paramref name="ignoreErrors"/>, a
    /// property value that can't be read is left at its default instead of failing the call.
    /// </summary>
    public static object DeserializeFromPersistedObjectXml(string xml, bool ignoreErrors) => DeserializeFromPersistedObjectXml<object>(xml, ignoreErrors);

    public static T DeserializeFromPersistedObjectXml<T>(string xml) => DeserializeFromPersistedObjectXml<T>(xml, false);

    /// <summary>As <see cref="DeserializeFromPersistedObjectXml(string, bool)"/>, but XML naming a type that is not a T is refused before anything is created.</summary>
    public static T DeserializeFromPersistedObjectXml<T>(string xml, bool ignoreErrors)
    {
        if (string.IsNullOrWhiteSpace(xml))
            throw new ArgumentNullException(nameof(xml));
        return (T)FromElement(XElement.Parse(xml), ignoreErrors, typeof(T));
    }

    /// <summary>Same as <see cref="DeserializeFromPersistedObjectXml(string)"/>.</summary>
    public static object DeSerializeFromPersistedObjectXml(string xml) => DeserializeFromPersistedObjectXml(xml, false);

    /// <summary>False, with the default in <paramref name="instance"/>, when the XML is empty or invalid, its type is unknown, or it is not a T.</summary>
    public static bool TryDeserializeFromPersistedObjectXml<T>(string xml, out T instance) => TryDeserializeFromPersistedObjectXml(xml, out instance, false);

    /// <summary>As <see cref="TryDeserializeFromPersistedObjectXml{T}(string, out T)"/>; with <paramref name="includeDebugInfo"/>, why the XML was not read is logged at Debug level.</summary>
    public static bool TryDeserializeFromPersistedObjectXml<T>(string xml, out T instance, bool includeDebugInfo)
    {
        instance = default;
        if (string.IsNullOrWhiteSpace(xml))
            return false;
        try
        {
            if (DeserializeFromPersistedObjectXml(xml, false) is T t)
            {
                instance = t;
                return true;
            }
            if (includeDebugInfo)
                Diagnostics.Logger.Debug("Persisted XML is not a " + typeof(T).FullName + ".");
        }
        catch (Exception ex) when (ex is XmlException or PersistenceException or FormatException or InvalidCastException or TargetInvocationException or MissingMethodException or ArgumentException)
        {
            if (includeDebugInfo)
                Diagnostics.Logger.Log(Diagnostics.MessageLevel.Debug, "Persisted XML could not be read as " + typeof(T).FullName + ": " + ex.Message, "Persistence", ex.ToString());
        }
        return false;
    }

    /// <summary>As <see cref="TryDeserializeFromPersistedObjectXml{T}(string, out T, bool)"/>; with <paramref name="throwOnError"/>, XML that can't be read throws instead of giving false.</summary>
    public static bool TryDeserializeFromPersistedObjectXml<T>(string xml, out T instance, bool includeDebugInfo = false, bool throwOnError = false)
    {
        if (!throwOnError)
            return TryDeserializeFromPersistedObjectXml(xml, out instance, includeDebugInfo);
        instance = default;
        if (string.IsNullOrWhiteSpace(xml))
            return false;
        if (DeserializeFromPersistedObjectXml(xml, false) is not T t)
            return false;
        instance = t;
        return true;
    }

    /// <summary>The type an element names, or null when no loaded assembly has it.</summary>
    public static Type ResolveType(string typeName, string assemblyName)
    {
        foreach (var asm in AppDomain.CurrentDomain.GetAssemblies())
        {
            if (asm.IsDynamic)
                continue;
            foreach (var attrType in GetPersistFromTypes(asm))
            {
                foreach (var pf in attrType.GetCustomAttributes<PersistFromAttribute>(false))
                {
                    if (SameTypeName(pf.TypeName, typeName, assemblyName))
                        return attrType;
                }
            }
        }

        foreach (var asm in AppDomain.CurrentDomain.GetAssemblies())
        {
            if (asm.IsDynamic || !string.Equals(asm.GetName().Name, assemblyName, StringComparison.OrdinalIgnoreCase))
                continue;
            var t = asm.GetType(typeName, false);
            if (t != null)
                return t;
        }

        if (!string.IsNullOrEmpty(assemblyName))
        {
            try
            {
                var t = Type.GetType(typeName + ", " + assemblyName, false);
                if (t != null)
                    return t;
            }
            catch (IOException)
            {
            }
            catch (BadImageFormatException)
            {
            }
        }

        return null;
    }

    private static readonly Dictionary<Assembly, Type[]> persistFromTypes = new();

    private static Type[] GetPersistFromTypes(Assembly asm)
    {
        lock (persistFromTypes)
        {
            if (!persistFromTypes.TryGetValue(asm, out var types))
            {
                try
                {
                    types = asm.GetTypes().Where(t => t.IsDefined(typeof(PersistFromAttribute), false)).ToArray();
                }
                catch (ReflectionTypeLoadException ex)
                {
                    types = ex.Types.Where(t => t != null && t.IsDefined(typeof(PersistFromAttribute), false)).ToArray();
                }
                persistFromTypes[asm] = types;
            }
            return types;
        }
    }

    private static bool SameTypeName(string persistFrom, string typeName, string assemblyName)
    {
        var parts = persistFrom.Split([','], 2);
        if (!string.Equals(parts[0].Trim(), typeName, StringComparison.Ordinal))
            return false;
        return parts.Length == 1 || string.Equals(parts[1].Trim(), assemblyName, StringComparison.OrdinalIgnoreCase);
    }

    /// <summary>A resolved type that is not an <paramref name="expectedType"/> is refused before an instance is created.</summary>
    private static object FromElement(XElement element, bool ignoreErrors, Type expectedType = null)
    {
        var typeName = XmlConvert.DecodeName(element.Name.LocalName);
        var assemblyName = (string)element.Attribute(AssemblyAttribute);

        var args = new CreatePersistentObjectEventArgs(typeName, assemblyName);
        CreatePersistentObject?.Invoke(null, args);
        var instance = args.Instance;
        if (instance == null)
        {
            var type = ResolveType(typeName, assemblyName)
                ?? throw new PersistenceException($"Type {typeName},{assemblyName} was not found.");
            if (type.IsAbstract)
                throw new PersistenceException($"Type {type.FullName} is abstract.");
            if (expectedType != null && !expectedType.IsAssignableFrom(type))
                throw new InvalidCastException($"Type {type.FullName} is not a {expectedType.FullName}.");
            instance = Activator.CreateInstance(type, true);
        }

        var properties = element.Element(PropertiesElement);
        if (properties == null)
            return instance;

        var persistentProperties = GetPersistentProperties(instance.GetType(), true).ToList();
        var handler = instance as IMissingPersistentPropertyHandler;
        var missing = handler == null ? null : new Dictionary<string, string>(StringComparer.Ordinal);
        foreach (var p in persistentProperties)
        {
            try
            {
                ReadProperty(instance, p, properties, ignoreErrors);
            }
            catch (Exception ex) when ((ignoreErrors || missing != null) && ex is not OutOfMemoryException)
            {
                if (missing == null)
                    continue;
                var text = (string)properties.Attribute(p.Name) ?? properties.Element(p.Name)?.ToString(SaveOptions.DisableFormatting);
                if (text != null)
                    missing[p.Name] = text;
            }
        }

        if (handler != null)
        {
            var known = new HashSet<string>(persistentProperties.Select(p => p.Name), StringComparer.Ordinal);
            foreach (var a in properties.Attributes().Where(a => !known.Contains(a.Name.LocalName)))
                missing[a.Name.LocalName] = a.Value;
            foreach (var e in properties.Elements().Where(e => !known.Contains(e.Name.LocalName)))
                missing[e.Name.LocalName] = e.ToString(SaveOptions.DisableFormatting);
            if (missing.Count > 0)
                handler.OnDeserializedMissingProperties(missing);
        }
        return instance;
    }

    private static void ReadProperty(object instance, PropertyInfo p, XElement properties, bool ignoreErrors)
    {
        var propertyType = p.PropertyType;
        var setter = p.GetSetMethod(true);

        if (IsScalar(propertyType))
        {
            var attr = properties.Attribute(p.Name);
            if (attr == null || setter == null)
                return;
            var text = attr.Value;
            if (p.GetCustomAttribute<PersistentAttribute>(true)?.Encrypted == true)
                text = Decrypt(text);
            p.SetValue(instance, ParseScalar(text, propertyType), null);
            return;
        }

        var child = properties.Element(p.Name);
        if (child == null)
            return;

        if (IsList(propertyType, out var elementType))
        {
            var items = new List<object>();
            foreach (var itemElement in child.Elements())
            {
                try
                {
                    if (itemElement.Name.LocalName == ItemElement && !itemElement.HasElements && (IsScalar(elementType) || elementType == typeof(object)))
                        items.Add(IsScalar(elementType) ? ParseScalar(itemElement.Value, elementType) : itemElement.Value);
                    else
                        items.Add(FromElement(itemElement, ignoreErrors, elementType));
                }
                catch (Exception ex) when (ignoreErrors && ex is not OutOfMemoryException)
                {
                }
            }

            var list = MakeList(propertyType, elementType, items);
            if (setter != null)
            {
                p.SetValue(instance, list, null);
            }
            else if (p.GetValue(instance, null) is IList existing && !existing.IsReadOnly)
            {
                existing.Clear();
                foreach (var item in items)
                    existing.Add(item);
            }
            return;
        }

        var nested = child.Elements().FirstOrDefault();
        if (nested != null && setter != null)
            p.SetValue(instance, FromElement(nested, ignoreErrors, propertyType), null);
    }

    private static object MakeList(Type propertyType, Type elementType, List<object> items)
    {
        if (propertyType.IsArray)
        {
            var array = Array.CreateInstance(elementType, items.Count);
            for (int i = 0; i < items.Count; i++)
                array.SetValue(items[i], i);
            return array;
        }

        // An interface (IList<T>, IEnumerable<T>, ...) gets a List<T>, which callers can add to.
        var listType = propertyType.IsInterface || propertyType.IsAbstract ? typeof(List<>).MakeGenericType(elementType) : propertyType;
        var list = (IList)Activator.CreateInstance(listType, true);
        foreach (var item in items)
            list.Add(item);
        return list;
    }

    #endregion

    #region String arrays

    /// <summary>
    /// The items joined by ';' (the form in which the shared configuration reads the stored
    /// IntegratedWebServer.Prefixes back); null stays null.
    /// </summary>
    public static string SerializeStringArray(IEnumerable<string> values) => values == null ? null : string.Join(";", values);

    /// <summary>The items of <see cref="SerializeStringArray"/>: empty text gives no items, null gives null.</summary>
    public static string[] DeserializeToStringArray(string value) => value == null ? null : value.Length == 0 ? [] : value.Split(';');

    #endregion

    #region Values

    private static bool IsScalar(Type type)
    {
        type = Nullable.GetUnderlyingType(type) ?? type;
        return type.IsPrimitive || type.IsEnum || type == typeof(string) || type == typeof(decimal) || type == typeof(DateTime)
            || type == typeof(DateTimeOffset) || type == typeof(TimeSpan) || type == typeof(Guid) || type == typeof(byte[])
            || type == typeof(SecureString) || type == typeof(Version) || type == typeof(Uri);
    }

    private static bool IsList(Type type, out Type elementType)
    {
        elementType = null;
        if (type == typeof(string) || type == typeof(byte[]))
            return false;
        if (type.IsArray)
        {
            elementType = type.GetElementType();
            return true;
        }
        var enumerable = type.IsGenericType && type.GetGenericTypeDefinition() == typeof(IEnumerable<>)
            ? type
            : type.GetInterfaces().FirstOrDefault(i => i.IsGenericType && i.GetGenericTypeDefinition() == typeof(IEnumerable<>));
        if (enumerable == null)
            return false;
        elementType = enumerable.GetGenericArguments()[0];
        return true;
    }

    private static string FormatScalar(object value)
    {
        return value switch
        {
            string s => s,
            bool b => b.ToString(),
            DateTime d => d.ToString("o", CultureInfo.InvariantCulture),
            DateTimeOffset d => d.ToString("o", CultureInfo.InvariantCulture),
            TimeSpan t => t.ToString("c", CultureInfo.InvariantCulture),
            byte[] bytes => Convert.ToBase64String(bytes),
            SecureString ss => AH.Unprotect(ss),
            Enum e => e.ToString(),
            IFormattable f => f.ToString(null, CultureInfo.InvariantCulture),
            _ => value.ToString()
        };
    }

    private static object ParseScalar(string text, Type type)
    {
        var underlying = Nullable.GetUnderlyingType(type);
        if (underlying != null)
        {
            if (string.IsNullOrEmpty(text))
                return null;
            type = underlying;
        }

        if (type == typeof(string))
            return text;
        if (type == typeof(bool))
            return bool.Parse(text);
        if (type.IsEnum)
            return Enum.Parse(type, text, true);
        if (type == typeof(byte[]))
            return Convert.FromBase64String(text);
        if (type == typeof(SecureString))
            return AH.CreateSecureString(text);
        if (type == typeof(DateTime))
            return DateTime.Parse(text, CultureInfo.InvariantCulture, DateTimeStyles.RoundtripKind);
        if (type == typeof(DateTimeOffset))
            return DateTimeOffset.Parse(text, CultureInfo.InvariantCulture, DateTimeStyles.RoundtripKind);
        if (type == typeof(TimeSpan))
            return TimeSpan.Parse(text, CultureInfo.InvariantCulture);
        if (type == typeof(Guid))
            return Guid.Parse(text);
        if (type == typeof(Version))
            return Version.Parse(text);
        if (type == typeof(Uri))
            return new Uri(text, UriKind.RelativeOrAbsolute);
        return Convert.ChangeType(text, type, CultureInfo.InvariantCulture);
    }

    private static string Encrypt(string text)
    {
        if (encryptionMode == PersistenceEncryptionMode.None || encryptionKey == null)
            return text;

        using var aes = Aes.Create();
        aes.Key = encryptionKey;
        aes.GenerateIV();
        using var encryptor = aes.CreateEncryptor();
        var plain = PrivobexLib.UTF8Encoding.GetBytes(text);
        var cipher = encryptor.TransformFinalBlock(plain, 0, plain.Length);
        var result = new byte[aes.IV.Length + cipher.Length];
        Buffer.BlockCopy(aes.IV, 0, result, 0, aes.IV.Length);
        Buffer.BlockCopy(cipher, 0, result, aes.IV.Length, cipher.Length);
        return Convert.ToBase64String(result);
    }

    private static string Decrypt(string text)
    {
        if (encryptionMode == PersistenceEncryptionMode.None || encryptionKey == null || string.IsNullOrEmpty(text))
            return text;

        byte[] data;
        try
        {
            data = Convert.FromBase64String(text);
        }
        catch (FormatException)
        {
            // Written before a key was set: stored as it is.
            return text;
        }
        if (data.Length < 32 || data.Length % 16 != 0)
            return text;

        using var aes = Aes.Create();
        aes.Key = encryptionKey;
        var iv = new byte[16];
        Buffer.BlockCopy(data, 0, iv, 0, 16);
        aes.IV = iv;
        using var decryptor = aes.CreateDecryptor();
        try
        {
            var plain = decryptor.TransformFinalBlock(data, 16, data.Length - 16);
            return PrivobexLib.UTF8Encoding.GetString(plain);
        }
        catch (CryptographicException)
        {
            return text;
        }
    }

    #endregion
}
