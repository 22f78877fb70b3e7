/*
 * Turns a method call into bytes and back: the declaring type, the method name, the parameter type
 * names, the serialized target and the serialized arguments. Deserialize must read the fields in
 * exactly the order Serialize writes them. Strings use BinaryWriter's length-prefixed UTF-8 form,
 * while counts and blobs use SlimBinaryFormatter length markers. Deserialize resolves the exact
 * overload from the parameter types and returns it with the rebuilt target and arguments. Return
 * values travel separately: SerializeResponse writes a one-byte flag saying whether the body is
 * plain or deflate-compressed, and DeserializeResponse reads that flag to decide how to decode.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Reflection;
using System.Text;
using Privobex.Agents.Hosting;
using Privobex.Extensibility;
using Privobex.IO;
using Privobex.Serialization;

namespace Privobex.Agents;

internal static class RemoteMethodSerializer
{
    // [0] [32 Length][.. Type+AssemblyName Bytes (UTF8) ..] | Target Type
    // [1] [32 Length][.. Method Bytes ..]
    // [2] [32 Length][.. Parameter Count (1+) ..]
    // [3] [32 Length][.. Parameter Type+AssemblyName Bytes (UTF8) ..] | Repeats for each parameter, may not exist
    // [4] [32 Length][.. Target Instance Bytes ..]
    // [5] [32 Length][.. Parameter Count (0+) ..] | Numeric, not type
    // [6] [32 Length][.. Parameter Bytes ..] | Repeats for each parameter, may not exist
    public static void Serialize(MethodBase method, object? targetObject, object?[]? arguments, Stream stream)
    {
        ArgumentNullException.ThrowIfNull(method);
        ArgumentNullException.ThrowIfNull(stream);

        var writer = new BinaryWriter(stream, PrivobexLib.UTF8Encoding);
        // Type names are the full name plus the assembly's simple name, with no version or culture
        // attached.
        writer.Write(method.DeclaringType!.FullName! + "," + method.DeclaringType.Assembly.GetName().Name!);
        writer.Write(method.Name);

        // Parameter types are sent as well as the arguments, so the receiver can pick the exact
        // overload rather than matching by name.
        var parameterTypes = method.GetParameters()
            .Select(p => p.ParameterType.FullName + "," + p.ParameterType.Assembly.GetName().Name)
            .ToList();

        SlimBinaryFormatter.WriteLength(writer.BaseStream, parameterTypes.Count);
        foreach (var parameterType in parameterTypes)
            writer.Write(parameterType);

        // The target is always written, even for a static method, so Deserialize can read a length
        // here unconditionally.
        var serializedTarget = SlimBinaryFormatter.SerializeToByteArray(targetObject);
        SlimBinaryFormatter.WriteLength(writer.BaseStream, serializedTarget.Length);
        writer.Write(serializedTarget);

        // A null argument array is written as a zero count, so the receiving side gets an empty
        // array rather than null.
        if (arguments != null)
        {
            SlimBinaryFormatter.WriteLength(writer.BaseStream, arguments.Length);
            foreach (var argument in arguments)
            {
                var serializedArgument = SlimBinaryFormatter.SerializeToByteArray(argument);
                SlimBinaryFormatter.WriteLength(writer.BaseStream, serializedArgument.Length);
                writer.Write(serializedArgument);
            }
        }
        else
        {
            SlimBinaryFormatter.WriteLength(writer.BaseStream, 0);
        }
    }
    public static DeserializedMethod Deserialize(Stream stream)
    {
        ArgumentNullException.ThrowIfNull(stream);

        var reader = new BinaryReader(stream, PrivobexLib.UTF8Encoding);
        // The target type is resolved through PrivobexExtensionsManager. Parameter types use
        // Type.GetType with throwOnError set, so an unknown name throws.
        var targetType = PrivobexExtensionsManager.GetPossiblyExtensibleType(reader.ReadString());
        var methodName = reader.ReadString();

        var argumentTypes = new Type[SlimBinaryFormatter.ReadLength(reader.BaseStream)];
        for (var i = 0; i < argumentTypes.Length; i++)
        {
            var typeName = reader.ReadString();
            argumentTypes[i] = Type.GetType(typeName, true)!;
        }
        // Searches public, non-public, instance and static members for an exact parameter-type
        // match. No match throws ArgumentException.
        var method = targetType.GetMethod(methodName, BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.Static, null, argumentTypes, null);
        if (method == null)
            throw new ArgumentException("Method " + methodName + " not found.");

        var targetObjectLength = SlimBinaryFormatter.ReadLength(reader.BaseStream);
        var targetObject = SlimBinaryFormatter.DeserializeFromByteArray(reader.ReadBytes(targetObjectLength));

        var argumentCount = SlimBinaryFormatter.ReadLength(reader.BaseStream);
        var arguments = new object?[argumentCount];
        for (var i = 0; i < arguments.Length; i++)
        {
            var argLength = SlimBinaryFormatter.ReadLength(reader.BaseStream);
            arguments[i] = SlimBinaryFormatter.DeserializeFromByteArray(reader.ReadBytes(argLength));
        }

        return new DeserializedMethod(method, targetObject!, arguments);
    }
    public static void SerializeResponse(Stream stream, object? response)
    {
        if (stream == null)
            throw new ArgumentNullException(nameof(stream));

        using var serialized = new TemporaryStream();

        SlimBinaryFormatter.Serialize(response, serialized);
        serialized.Position = 0;
        // A body of 4096 bytes or less goes out uncompressed after a 0 flag. Anything larger gets
        // a 1 flag and deflate. For example, a 5000-byte body is written as 1 followed by
        // compressed data.
        if (serialized.Length <= 4096)
        {
            stream.WriteByte(0);

            serialized.CopyTo(stream, 4096);
        }
        else
        {
            stream.WriteByte(1);

            // compress the data since network cost is likely a potential bottleneck
            using var deflated = new DeflateStream(stream, CompressionLevel.Fastest, true);

            // Disposing the deflate stream at the end of this block writes its final bytes. It was
            // opened with leaveOpen, so the caller's stream stays open.
            serialized.CopyTo(deflated);
        }
    }
    public static object? DeserializeResponse(Stream stream)
    {
        if (stream == null)
            throw new ArgumentNullException(nameof(stream));

        // Every flag other than 0 is treated as compressed, including the -1 that ReadByte returns
        // on an empty stream.
        switch (stream.ReadByte())
        {
            case 0:
                return SlimBinaryFormatter.Deserialize(stream);
            default:
                using (var inflated = new DeflateStream(stream, CompressionMode.Decompress, true))
                    return SlimBinaryFormatter.Deserialize(inflated);
        }
    }

    /// <summary>
    /// Carries what Deserialize rebuilt: the resolved method, the target it will be called on and
    /// the argument values in parameter order.
    /// </summary>
    public sealed class DeserializedMethod
    {
        internal DeserializedMethod(MethodBase method, object targetObject, object?[] arguments)
        {
            this.Method = method;
            this.TargetObject = targetObject;
            this.Arguments = arguments;
        }
        public MethodBase Method { get; }
        public object TargetObject { get; }
        public object?[] Arguments { get; }
    }
}
