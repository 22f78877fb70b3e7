using System.Globalization;
using System.Reflection;
using Privobex.ExecutionEngine;
using Privobex.ExecutionEngine.Variables;

namespace Privobex.BuildMaster
{
    /// <summary>
    /// The product's helpers, reached as <c>Util.X</c> from its own namespaces.
    /// </summary>
    public static partial class Util
    {
        /// <summary>The first of the values whose text is neither null nor empty, or null.</summary>
        public static string CoalesceStr(params object[] values) => AH.CoalesceStr(values);

        public static string CoalesceStr<T1, T2>(T1 value1, T2 value2) => AH.CoalesceStr(value1, value2);

        public static string NullIf(string value, string nullValue) => AH.NullIf(value, nullValue);

        public static T? NullIf<T>(T value, T nullValue) where T : struct => AH.NullIf(value, nullValue);

        /// <summary>Concatenates the parts, or gives "" when any part is null or empty.</summary>
        public static string ConcatNE(params object[] values) => AH.ConcatNE(values);

        public static class Bool
        {
            /// <summary>The value as a bool; false when it is not one.</summary>
            public static bool ParseF(string value) => ParseN(value) ?? false;

            /// <summary>The value as a bool; null when it is not one.</summary>
            public static bool? ParseN(string value) => bool.TryParse(value?.Trim(), out var result) ? result : null;
        }

        public static partial class Files
        {
            /// <summary>The size of the file at the path, as <see cref="GetShortFileSize(long)"/> gives it.</summary>
            public static string GetShortFileSize(string fileName) => GetShortFileSize(new FileInfo(fileName).Length);

            /// <summary>The size in bytes, KB, MB or GB, whichever keeps the number below 1024.</summary>
            public static string GetShortFileSize(long bytes)
            {
                string[] units = { "bytes", "KB", "MB", "GB", "TB" };
                double size = bytes;
                int unit = 0;
                while (size >= 1024 && unit < units.Length - 1)
                {
                    size /= 1024;
                    unit++;
                }
                return unit == 0 ? bytes + " bytes" : size.ToString("0.#", CultureInfo.InvariantCulture) + " " + units[unit];
            }

            /// <summary>
            /// The local directory the command names, with its files (size, date and attributes)
            /// and, when it asks, its subdirectories; paths start with the root's full path when it
            /// asks for that, else they are relative. A folder that can't be read is listed empty
            /// and its error returned with the result.
            /// </summary>
            public static Privobex.BuildMaster.Files.GetDirectoryEntryResult GetDirectoryEntry(Privobex.BuildMaster.Files.GetDirectoryEntryCommand command)
            {
                if (command == null)
                    throw new ArgumentNullException(nameof(command));

                var root = new DirectoryInfo(command.Path);
                var errors = new List<Exception>();
                var entry = ReadDirectory(root, command.IncludeRootPath ? root.FullName : string.Empty, command.Recurse, errors);
                return new Privobex.BuildMaster.Files.GetDirectoryEntryResult(entry, errors.ToArray());
            }

            /// <summary>
            /// The folders and files of the zip file at the path, as a tree whose root has an empty
            /// path; an entry's path is its name in the zip without the trailing slash.
            /// </summary>
            public static Privobex.BuildMaster.Files.DirectoryEntryInfo GetZipEntryInfo(string zipFileName)
            {
                var folders = new SortedSet<string>(StringComparer.OrdinalIgnoreCase) { string.Empty };
                var files = new List<(string Folder, Privobex.BuildMaster.Files.FileEntryInfo File)>();
                using (var zip = System.IO.Compression.ZipFile.OpenRead(zipFileName))
                {
                    foreach (var entry in zip.Entries)
                    {
                        var path = entry.FullName.Replace('\\', '/').TrimEnd('/');
                        var folder = entry.FullName.EndsWith("/") || entry.FullName.EndsWith("\\") ? path : ParentOf(path);
                        for (var f = folder; f.Length > 0; f = ParentOf(f))
                            folders.Add(f);
                        if (folder != path)
                            files.Add((folder, new Privobex.BuildMaster.Files.FileEntryInfo(entry.Name, path)));
                    }
                }

                Privobex.BuildMaster.Files.DirectoryEntryInfo Build(string folder) => new(
                    folder.Length == 0 ? string.Empty : folder.Substring(folder.LastIndexOf('/') + 1),
                    folder,
                    folders.Where(f => f.Length > 0 && string.Equals(ParentOf(f), folder, StringComparison.OrdinalIgnoreCase)).Select(Build),
                    files.Where(f => string.Equals(f.Folder, folder, StringComparison.OrdinalIgnoreCase)).Select(f => f.File));

                return Build(string.Empty);
            }

            private static string ParentOf(string path) => path.LastIndexOf('/') is var i and >= 0 ? path.Substring(0, i) : string.Empty;

            private static Privobex.BuildMaster.Files.DirectoryEntryInfo ReadDirectory(DirectoryInfo directory, string path, bool recurse, List<Exception> errors)
            {
                Privobex.BuildMaster.Files.FileEntryInfo[] files = null;
                Privobex.BuildMaster.Files.DirectoryEntryInfo[] subdirectories = null;
                try
                {
                    files = directory.GetFiles()
                        .Select(f => (Privobex.BuildMaster.Files.FileEntryInfo)new Privobex.BuildMaster.Files.ExtendedFileEntryInfo(f.Name, Path.Combine(path, f.Name), f.Length, f.LastWriteTimeUtc, f.Attributes))
                        .ToArray();
                    if (recurse)
                        subdirectories = directory.GetDirectories().Select(d => ReadDirectory(d, Path.Combine(path, d.Name), true, errors)).ToArray();
                }
                catch (Exception ex) when (ex is IOException || ex is UnauthorizedAccessException)
                {
                    errors.Add(ex);
                }

                return new Privobex.BuildMaster.Files.DirectoryEntryInfo(directory.Name, path, subdirectories, files);
            }
        }

        public static class Int
        {
            /// <summary>The value as an int; null when it is not one.</summary>
            public static int? ParseN(string value) => AH.ParseInt(value?.Trim());

            /// <summary>The value as an int; 0 when it is not one.</summary>
            public static int ParseZ(string value) => ParseN(value) ?? 0;
        }

        public static class JavaScript
        {
            public static string ToJson(object value) => PrivobexLib.Util.JavaScript.ToJson(value);

            public static void WriteJson(TextWriter writer, object value) => PrivobexLib.Util.JavaScript.WriteJson(writer, value);

            public static string JsonEncode(string value, bool singleQuoted = false) => PrivobexLib.Util.JavaScript.JsonEncode(value, singleQuoted);

            /// <summary>The text escaped for use inside a JavaScript string literal (no quotes added).</summary>
            public static string Escape(string value) => JsonEncode(value, false);

            public static JavaScriptLiteral Literal(string script) => PrivobexLib.Util.JavaScript.Literal(script);
        }

        public static class Persistence
        {
            public static string SerializeToPersistedObjectXml(object instance) => global::Privobex.Serialization.Persistence.SerializeToPersistedObjectXml(instance);

            public static object DeserializeFromPersistedObjectXml(string xml) => global::Privobex.Serialization.Persistence.DeserializeFromPersistedObjectXml(xml);

            public static object DeSerializeFromPersistedObjectXml(string xml) => global::Privobex.Serialization.Persistence.DeserializeFromPersistedObjectXml(xml);

            public static IEnumerable<System.Reflection.PropertyInfo> GetPersistentProperties(Type type, bool includePrivates) => global::Privobex.Serialization.Persistence.GetPersistentProperties(type, includePrivates);

            public static string SerializeStringArray(IEnumerable<string> values) => global::Privobex.Serialization.Persistence.SerializeStringArray(values);

            public static string[] DeserializeToStringArray(string value) => global::Privobex.Serialization.Persistence.DeserializeToStringArray(value);

            /// <summary>
            /// The persisted properties of the XML as members of a dynamic object, for a type this
            /// program no longer has: scalars as their text, lists of items as string arrays, other
            /// values as their XML.
            /// </summary>
            public static dynamic CreateDynamicInstanceFromXml(string xml)
            {
                IDictionary<string, object> instance = new System.Dynamic.ExpandoObject();
                var properties = System.Xml.Linq.XElement.Parse(xml).Element("Properties");
                if (properties != null)
                {
                    foreach (var a in properties.Attributes())
                        instance[a.Name.LocalName] = a.Value;
                    foreach (var e in properties.Elements())
                        instance[e.Name.LocalName] = e.Elements().All(i => i.Name.LocalName == "Item") ? e.Elements().Select(i => i.Value).ToArray() : e.ToString(System.Xml.Linq.SaveOptions.DisableFormatting);
                }
                return instance;
            }
        }

        public static class Reflection
        {
            /// <summary>The first attribute of the type on the member, type or assembly (inherited ones included), or null.</summary>
            public static TAttribute GetCustomAttribute<TAttribute>(ICustomAttributeProvider provider) where TAttribute : Attribute
                => provider?.GetCustomAttributes(typeof(TAttribute), true).OfType<TAttribute>().FirstOrDefault();

            public static TAttribute[] GetCustomAttributes<TAttribute>(ICustomAttributeProvider provider) where TAttribute : Attribute
                => provider?.GetCustomAttributes(typeof(TAttribute), true).OfType<TAttribute>().ToArray() ?? [];
        }

        public static partial class Variables
        {
            /// <summary>
            /// Reads a variable as a user enters it: the name's prefix ($, @ or %; none means $)
            /// gives its type, braces around the name are allowed, and the value is stored as UTF-8.
            /// </summary>
            public static VariableInputParseResult ExtractVariableData(string name, string value)
            {
                if (string.IsNullOrWhiteSpace(name))
                    throw new ArgumentNullException(nameof(name));

                var text = name.Trim();
                var type = RuntimeValueType.Scalar;
                switch (text[0])
                {
                    case '$':
                        text = text.Substring(1);
                        break;
                    case '@':
                        type = RuntimeValueType.Vector;
                        text = text.Substring(1);
                        break;
                    case '%':
                        type = RuntimeValueType.Map;
                        text = text.Substring(1);
                        break;
                }

                if (text.Length > 1 && text[0] == '{' && text[text.Length - 1] == '}')
                    text = text.Substring(1, text.Length - 2);

                if (!RuntimeVariableName.IsLegalVariableName(text))
                    throw new ArgumentException("Invalid variable name: " + name, nameof(name));

                var typeCode = type switch
                {
                    RuntimeValueType.Vector => "V",
                    RuntimeValueType.Map => "M",
                    _ => "S"
                };

                return new VariableInputParseResult(new RuntimeVariableName(text, type), typeCode, PrivobexLib.UTF8Encoding.GetBytes(value ?? string.Empty));
            }

            /// <summary>
            /// Stores the runtime variables as the execution's deployment variables, inside the caller's
            /// transaction when db has begun one: a scalar as its text, a vector or map as its literal.
            /// </summary>
            public static async Task CreateDeploymentVariablesAsync(int executionId, IEnumerable<Privobex.ExecutionEngine.Executer.IRuntimeVariable> variables, Privobex.BuildMaster.Data.DB.Context db)
            {
                foreach (var variable in variables ?? [])
                {
                    var value = variable.GetValue();
                    var typeCode = value.ValueType switch
                    {
                        RuntimeValueType.Vector => "V",
                        RuntimeValueType.Map => "M",
                        _ => "S"
                    };
                    await db.Variables_CreateDeploymentVariableAsync(executionId, variable.Name.Name, typeCode, PrivobexLib.UTF8Encoding.GetBytes(value.ToString()), Privobex.Data.YNIndicator.No, Privobex.Data.YNIndicator.No).ConfigureAwait(false);
                }
            }

            /// <summary>
            /// Replaces variables in the object's persistent string and string[] properties, in place, through the
            /// older evaluation context: a function's legacy alias as %ALIAS%, then $Name, ${Name} and $Function(...).
            /// </summary>
            public static void ApplyVariableReplacementsToPersistentProperties(Extensibility.IExtensible obj, Extensibility.VariableFunctions.ILegacyVariableEvaluationContext context)
                => ApplyVariableReplacementsToPersistentProperties(obj, context, null);

            /// <summary>
            /// As the overload without a code; <paramref name="variableSupportCode"/> "L" replaces only the legacy
            /// %ALIAS% form and "N" only the $ forms.
            /// </summary>
            public static void ApplyVariableReplacementsToPersistentProperties(Extensibility.IExtensible obj, Extensibility.VariableFunctions.ILegacyVariableEvaluationContext context, string variableSupportCode)
            {
                if (obj == null)
                    throw new ArgumentNullException(nameof(obj));
                if (context == null)
                    throw new ArgumentNullException(nameof(context));

                string replace(string text)
                {
                    if (string.IsNullOrEmpty(text))
                        return text;
                    if (variableSupportCode != "N")
                    {
                        text = System.Text.RegularExpressions.Regex.Replace(
                            text,
                            "%([A-Za-z0-9_]+)%",
                            m => context.GetFunctionByAlias(m.Groups[1].Value)?.Evaluate(context.GenericContext).AsString() ?? m.Value
                        );
                    }
                    if (variableSupportCode != "L")
                        text = ProcessedString.Parse(text).Evaluate(new LegacyContextEvaluation(context)).AsString();
                    return text;
                }

                foreach (var property in Serialization.Persistence.GetPersistentProperties(obj.GetType(), false))
                {
                    if (property.GetValue(obj) is string text)
                    {
                        property.SetValue(obj, replace(text));
                    }
                    else if (property.GetValue(obj) is string[] values)
                    {
                        for (int i = 0; i < values.Length; i++)
                            values[i] = replace(values[i]);
                    }
                }
            }

            /// <summary>The plan engine's questions answered by the older context: scalar variables and functions by name.</summary>
            private sealed class LegacyContextEvaluation(Extensibility.VariableFunctions.ILegacyVariableEvaluationContext context) : ExecutionEngine.Variables.IVariableEvaluationContext
            {
                public RuntimeValue? TryGetVariableValue(RuntimeVariableName variableName)
                {
                    var value = variableName.Type == RuntimeValueType.Scalar ? context.GetVariableValue(variableName.Name) : null;
                    return value == null ? null : new RuntimeValue(value);
                }

                public async ValueTask<RuntimeValue?> TryEvaluateFunctionAsync(RuntimeVariableName functionName, IList<RuntimeValue> arguments)
                {
                    var function = context.GetFunction(functionName.Name);
                    if (function == null)
                        return null;
                    function.Initialize(arguments);
                    return await function.EvaluateAsync(context.GenericContext).ConfigureAwait(false);
                }
            }

            /// <summary>A variable as entered: its name and type, the type's stored code (S, V or M) and its value as UTF-8.</summary>
            public sealed class VariableInputParseResult(RuntimeVariableName name, string variableTypeCode, byte[] value)
            {
                public RuntimeVariableName Name { get; } = name;
                public string VariableTypeCode { get; } = variableTypeCode;
                public byte[] Value { get; } = value;
            }
        }
    }
}
