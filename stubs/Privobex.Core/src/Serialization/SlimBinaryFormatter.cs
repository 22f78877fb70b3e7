// Replacement for the maker's core library: only the members this product calls.
using System.Collections;
using System.Reflection;
using System.Runtime.Serialization;
using Privobex.IO;

namespace Privobex.Serialization;

/// <summary>
/// Compact binary serialization of messages: primitives, strings, byte arrays, enums, dates,
/// arrays, lists, dictionaries, file infos, exceptions (as type name and message), and objects by
/// their [SlimSerializable] properties and fields (or, when a type marks none, its public
/// read/write properties). Each value starts with a tag byte; types are written by full name and
/// assembly name.
/// </summary>
public static class SlimBinaryFormatter
{
    private enum Tag : byte
    {
        Null = 0,
        False,
        True,
        Byte,
        SByte,
        Int16,
        UInt16,
        Int32,
        UInt32,
        Int64,
        UInt64,
        Single,
        Double,
        Decimal,
        Char,
        String,
        DateTime,
        DateTimeOffset,
        TimeSpan,
        Guid,
        Bytes,
        Enum,
        Array,
        List,
        Dictionary,
        Object,
        FileInfo,
        DirectoryInfo,
        Exception,
        Version,
        Type
    }

    public static byte[] SerializeToByteArray(object value)
    {
        using var stream = new MemoryStream();
        Serialize(value, stream);
        return stream.ToArray();
    }

    public static object DeserializeFromByteArray(byte[] data)
    {
        if (data == null)
            throw new ArgumentNullException(nameof(data));
        using var stream = new MemoryStream(data, false);
        return Deserialize(stream);
    }

    public static void Serialize(object value, Stream stream)
    {
        if (stream == null)
            throw new ArgumentNullException(nameof(stream));
        using var writer = new BinaryWriter(stream, PrivobexLib.UTF8Encoding, true);
        Write(writer, value);
        writer.Flush();
    }

    public static object Deserialize(Stream stream)
    {
        if (stream == null)
            throw new ArgumentNullException(nameof(stream));
        using var reader = new BinaryReader(stream, PrivobexLib.UTF8Encoding, true);
        return Read(reader);
    }

    /// <summary>Writes a non-negative count in 7-bit groups (1 byte below 128).</summary>
    public static void WriteLength(Stream stream, int length)
    {
        if (length < 0)
            throw new ArgumentOutOfRangeException(nameof(length));
        uint v = (uint)length;
        while (v >= 0x80)
        {
            stream.WriteByte((byte)(v | 0x80));
            v >>= 7;
        }
        stream.WriteByte((byte)v);
    }

    public static int ReadLength(Stream stream)
    {
        int result = 0;
        for (int shift = 0; shift < 35; shift += 7)
        {
            int b = stream.ReadByte();
            if (b < 0)
                throw new EndOfStreamException();
            result |= (b & 0x7F) << shift;
            if ((b & 0x80) == 0)
                return result;
        }
        throw new InvalidDataException("Invalid length.");
    }

    private static void Write(BinaryWriter w, object value)
    {
        switch (value)
        {
            case null:
                w.Write((byte)Tag.Null);
                return;
            case bool b:
                w.Write((byte)(b ? Tag.True : Tag.False));
                return;
            case Enum e:
                w.Write((byte)Tag.Enum);
                WriteType(w, e.GetType());
                w.Write(Convert.ToInt64(e, System.Globalization.CultureInfo.InvariantCulture));
                return;
            case byte v: w.Write((byte)Tag.Byte); w.Write(v); return;
            case sbyte v: w.Write((byte)Tag.SByte); w.Write(v); return;
            case short v: w.Write((byte)Tag.Int16); w.Write(v); return;
            case ushort v: w.Write((byte)Tag.UInt16); w.Write(v); return;
            case int v: w.Write((byte)Tag.Int32); w.Write(v); return;
            case uint v: w.Write((byte)Tag.UInt32); w.Write(v); return;
            case long v: w.Write((byte)Tag.Int64); w.Write(v); return;
            case ulong v: w.Write((byte)Tag.UInt64); w.Write(v); return;
            case float v: w.Write((byte)Tag.Single); w.Write(v); return;
            case double v: w.Write((byte)Tag.Double); w.Write(v); return;
            case decimal v: w.Write((byte)Tag.Decimal); w.Write(v); return;
            case char v: w.Write((byte)Tag.Char); w.Write((ushort)v); return;
            case string s:
                w.Write((byte)Tag.String);
                WriteString(w, s);
                return;
            case DateTime d:
                w.Write((byte)Tag.DateTime);
                w.Write(d.ToBinary());
                return;
            case DateTimeOffset d:
                w.Write((byte)Tag.DateTimeOffset);
                w.Write(d.Ticks);
                w.Write((short)d.Offset.TotalMinutes);
                return;
            case TimeSpan t:
                w.Write((byte)Tag.TimeSpan);
                w.Write(t.Ticks);
                return;
            case Guid g:
                w.Write((byte)Tag.Guid);
                w.Write(g.ToByteArray());
                return;
            case byte[] bytes:
                w.Write((byte)Tag.Bytes);
                WriteLength(w.BaseStream, bytes.Length);
                w.Write(bytes);
                return;
            case Version version:
                w.Write((byte)Tag.Version);
                WriteString(w, version.ToString());
                return;
            case Type type:
                w.Write((byte)Tag.Type);
                WriteType(w, type);
                return;
            case SlimFileInfo fi:
                w.Write((byte)Tag.FileInfo);
                WriteString(w, fi.FullName);
                w.Write(fi.LastWriteTimeUtc.Ticks);
                w.Write(fi.Size);
                w.Write((int)fi.Attributes);
                return;
            case SlimDirectoryInfo di:
                w.Write((byte)Tag.DirectoryInfo);
                WriteString(w, di.FullName);
                w.Write(di.LastWriteTimeUtc.Ticks);
                w.Write((int)di.Attributes);
                return;
            case Exception ex when GetSlimMembers(ex.GetType()).Count == 0:
                w.Write((byte)Tag.Exception);
                WriteType(w, ex.GetType());
                WriteString(w, ex.Message);
                WriteString(w, ex.ToString());
                return;
            case Array array:
                w.Write((byte)Tag.Array);
                WriteType(w, array.GetType().GetElementType());
                WriteLength(w.BaseStream, array.Length);
                foreach (var item in array)
                    Write(w, item);
                return;
            case IDictionary dict:
                w.Write((byte)Tag.Dictionary);
                WriteType(w, dict.GetType());
                WriteLength(w.BaseStream, dict.Count);
                foreach (DictionaryEntry entry in dict)
                {
                    Write(w, entry.Key);
                    Write(w, entry.Value);
                }
                return;
            case IList list when !IsSlimObject(value.GetType()):
                w.Write((byte)Tag.List);
                WriteType(w, list.GetType());
                WriteLength(w.BaseStream, list.Count);
                foreach (var item in list)
                    Write(w, item);
                return;
        }

        var objType = value.GetType();
        w.Write((byte)Tag.Object);
        WriteType(w, objType);
        var members = GetSlimMembers(objType);
        WriteLength(w.BaseStream, members.Count);
        foreach (var m in members)
        {
            WriteString(w, m.Name);
            Write(w, m is PropertyInfo p ? p.GetValue(value, null) : ((FieldInfo)m).GetValue(value));
        }
    }

    private static object Read(BinaryReader r)
    {
        var tag = (Tag)r.ReadByte();
        switch (tag)
        {
            case Tag.Null: return null;
            case Tag.False: return false;
            case Tag.True: return true;
            case Tag.Byte: return r.ReadByte();
            case Tag.SByte: return r.ReadSByte();
            case Tag.Int16: return r.ReadInt16();
            case Tag.UInt16: return r.ReadUInt16();
            case Tag.Int32: return r.ReadInt32();
            case Tag.UInt32: return r.ReadUInt32();
            case Tag.Int64: return r.ReadInt64();
            case Tag.UInt64: return r.ReadUInt64();
            case Tag.Single: return r.ReadSingle();
            case Tag.Double: return r.ReadDouble();
            case Tag.Decimal: return r.ReadDecimal();
            case Tag.Char: return (char)r.ReadUInt16();
            case Tag.String: return ReadString(r);
            case Tag.DateTime: return DateTime.FromBinary(r.ReadInt64());
            case Tag.DateTimeOffset:
            {
                var ticks = r.ReadInt64();
                return new DateTimeOffset(ticks, TimeSpan.FromMinutes(r.ReadInt16()));
            }
            case Tag.TimeSpan: return new TimeSpan(r.ReadInt64());
            case Tag.Guid: return new Guid(r.ReadBytes(16));
            case Tag.Bytes: return ReadExactly(r, ReadLength(r.BaseStream));
            case Tag.Version: return Version.Parse(ReadString(r));
            case Tag.Type: return ReadType(r);
            case Tag.Enum:
            {
                var type = ReadType(r);
                return Enum.ToObject(type, r.ReadInt64());
            }
            case Tag.FileInfo:
            {
                var name = ReadString(r);
                var ticks = r.ReadInt64();
                var size = r.ReadInt64();
                return new SlimFileInfo(name, new DateTime(ticks, DateTimeKind.Utc), size, (FileAttributes)r.ReadInt32());
            }
            case Tag.DirectoryInfo:
            {
                var name = ReadString(r);
                var ticks = r.ReadInt64();
                return new SlimDirectoryInfo(name, new DateTime(ticks, DateTimeKind.Utc), (FileAttributes)r.ReadInt32());
            }
            case Tag.Exception:
            {
                var type = TryReadType(r);
                var message = ReadString(r);
                var details = ReadString(r);
                return CreateException(type, message, details);
            }
            case Tag.Array:
            {
                var elementType = ReadType(r);
                var array = Array.CreateInstance(elementType, ReadLength(r.BaseStream));
                for (int i = 0; i < array.Length; i++)
                    array.SetValue(Read(r), i);
                return array;
            }
            case Tag.List:
            {
                var type = ReadType(r);
                var list = (IList)Activator.CreateInstance(type, true);
                int count = ReadLength(r.BaseStream);
                for (int i = 0; i < count; i++)
                    list.Add(Read(r));
                return list;
            }
            case Tag.Dictionary:
            {
                var type = ReadType(r);
                var dict = (IDictionary)Activator.CreateInstance(type, true);
                int count = ReadLength(r.BaseStream);
                for (int i = 0; i < count; i++)
                {
                    var key = Read(r);
                    dict[key] = Read(r);
                }
                return dict;
            }
            case Tag.Object:
            {
                var type = ReadType(r);
                var instance = type.GetConstructor(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic, null, Type.EmptyTypes, null) != null
                    ? Activator.CreateInstance(type, true)
                    : FormatterServices.GetUninitializedObject(type);
                var members = GetSlimMembers(type).ToDictionary(m => m.Name, StringComparer.Ordinal);
                int count = ReadLength(r.BaseStream);
                for (int i = 0; i < count; i++)
                {
                    var name = ReadString(r);
                    var value = Read(r);
                    if (!members.TryGetValue(name, out var member))
                        continue;
                    if (member is PropertyInfo p)
                        SetProperty(instance, p, value);
                    else
                        ((FieldInfo)member).SetValue(instance, ConvertValue(value, ((FieldInfo)member).FieldType));
                }
                return instance;
            }
            default:
                throw new InvalidDataException("Unknown value tag " + (byte)tag + ".");
        }
    }

    private static void SetProperty(object instance, PropertyInfo p, object value)
    {
        var setter = p.GetSetMethod(true);
        if (setter != null)
        {
            setter.Invoke(instance, [ConvertValue(value, p.PropertyType)]);
            return;
        }
        // Get-only auto-property: set its backing field.
        var field = p.DeclaringType.GetField("<" + p.Name + ">k__BackingField", BindingFlags.Instance | BindingFlags.NonPublic);
        field?.SetValue(instance, ConvertValue(value, p.PropertyType));
    }

    private static object ConvertValue(object value, Type targetType)
    {
        if (value == null || targetType.IsInstanceOfType(value))
            return value;
        if (value is Array array && targetType.IsArray)
        {
            var converted = Array.CreateInstance(targetType.GetElementType(), array.Length);
            for (int i = 0; i < array.Length; i++)
                converted.SetValue(ConvertValue(array.GetValue(i), targetType.GetElementType()), i);
            return converted;
        }
        var underlying = Nullable.GetUnderlyingType(targetType) ?? targetType;
        if (underlying.IsEnum)
            return Enum.ToObject(underlying, value);
        if (value is IConvertible && typeof(IConvertible).IsAssignableFrom(underlying))
            return Convert.ChangeType(value, underlying, System.Globalization.CultureInfo.InvariantCulture);
        return value;
    }

    private static Exception CreateException(Type type, string message, string details)
    {
        if (type != null && typeof(Exception).IsAssignableFrom(type))
        {
            var ctor = type.GetConstructor([typeof(string)]);
            if (ctor != null)
            {
                try
                {
                    return (Exception)ctor.Invoke([message]);
                }
                catch (TargetInvocationException)
                {
                }
            }
        }
        return new Exception(message);
    }

    private static readonly Dictionary<Type, IReadOnlyList<MemberInfo>> memberCache = new();

    private static bool IsSlimObject(Type type) => GetSlimMembers(type).Any(m => m.IsDefined(typeof(SlimSerializableAttribute), true));

    private static IReadOnlyList<MemberInfo> GetSlimMembers(Type type)
    {
        lock (memberCache)
        {
            if (memberCache.TryGetValue(type, out var cached))
                return cached;

            var members = new List<MemberInfo>();
            var seen = new HashSet<string>(StringComparer.Ordinal);
            for (var t = type; t != null && t != typeof(object); t = t.BaseType)
            {
                const BindingFlags flags = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly;
                foreach (var p in t.GetProperties(flags))
                {
                    if (p.GetIndexParameters().Length == 0 && p.IsDefined(typeof(SlimSerializableAttribute), true) && seen.Add(p.Name))
                        members.Add(p);
                }
                foreach (var f in t.GetFields(flags))
                {
                    if (f.IsDefined(typeof(SlimSerializableAttribute), true) && seen.Add(f.Name))
                        members.Add(f);
                }
            }

            // A [Serializable] type (DriveInfo) is rebuilt from its fields, as the runtime's formatters do; others through their public setters.
            if (members.Count == 0 && type.IsSerializable && !typeof(Exception).IsAssignableFrom(type))
            {
                for (var t = type; t != null && t != typeof(object); t = t.BaseType)
                    members.AddRange(t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly).Where(f => !f.IsNotSerialized && seen.Add(f.Name)));
            }
            else if (members.Count == 0 && !typeof(Exception).IsAssignableFrom(type))
            {
                members.AddRange(type.GetProperties(BindingFlags.Instance | BindingFlags.Public)
                    .Where(p => p.GetIndexParameters().Length == 0 && p.CanRead && p.GetSetMethod(true) != null));
            }

            memberCache[type] = members;
            return members;
        }
    }

    private static void WriteString(BinaryWriter w, string s)
    {
        if (s == null)
        {
            w.Write((byte)0);
            return;
        }
        var bytes = PrivobexLib.UTF8Encoding.GetBytes(s);
        WriteLength(w.BaseStream, bytes.Length + 1);
        w.Write(bytes);
    }

    private static string ReadString(BinaryReader r)
    {
        int length = ReadLength(r.BaseStream);
        if (length == 0)
            return null;
        return PrivobexLib.UTF8Encoding.GetString(ReadExactly(r, length - 1));
    }

    private static byte[] ReadExactly(BinaryReader r, int count)
    {
        var bytes = r.ReadBytes(count);
        if (bytes.Length != count)
            throw new EndOfStreamException();
        return bytes;
    }

    private static void WriteType(BinaryWriter w, Type type)
    {
        WriteString(w, type.FullName);
        WriteString(w, type.Assembly.GetName().Name);
    }

    private static Type ReadType(BinaryReader r)
    {
        var type = TryReadType(r, out var name);
        return type ?? throw new SerializationException("Type " + name + " was not found.");
    }

    private static Type TryReadType(BinaryReader r) => TryReadType(r, out _);

    private static Type TryReadType(BinaryReader r, out string name)
    {
        var typeName = ReadString(r);
        var assemblyName = ReadString(r);
        name = typeName + "," + assemblyName;
        return Persistence.ResolveType(typeName, assemblyName) ?? Type.GetType(typeName, false);
    }
}
