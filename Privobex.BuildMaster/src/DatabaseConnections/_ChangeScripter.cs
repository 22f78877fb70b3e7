/*
 * Builds a standalone console executable that applies a release's database change scripts.
 * Generate selects the scripts for one deployable up to the release's sequence and writes them,
 * plus any extra named scripts, as a deflate-compressed binary blob. It then creates a separate
 * AppDomain and fills in a ChangeScripterBuilder proxy there with the connection type, connection
 * string, names, blob and dependency file paths. The builder emits bmdbupdate.exe into a temp
 * directory. Its entry point registers an assembly resolver, inflates and loads the embedded
 * dependencies, then runs a generated DatabaseUpdaterProgram subclass for the connection type.
 * Generate copies the exe into memory, deletes the directory and unloads the domain.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Reflection;
using System.Reflection.Emit;
using System.Text;
using Privobex.BuildMaster.Data;
using Privobex.BuildMaster.Data.Tables;
using Privobex.BuildMaster.Extensibility;
using Privobex.IO;

namespace Privobex.BuildMaster.DatabaseConnections
{
    public static class ChangeScripter
    {
        /// <summary>
        /// Returns an in-memory copy of the generated exe, positioned at 0. The connection type
        /// must work as the type argument of DatabaseUpdaterProgram and be findable by full name
        /// once its assembly is loaded.
        /// </summary>
        public static Stream Generate(Type connectionType, int applicationId, int? deployableId, string releaseNumber, string connectionString, IEnumerable<KeyValuePair<string, string>> additionalScripts)
        {
            Releases_Slim release = DB.Releases_GetReleaseSlim(applicationId, releaseNumber);
            long seq = release.Release_Sequence;
            string releaseName = release.Release_Name;
            // Deployable_Id is compared as int?, so a null deployableId matches only scripts with
            // no deployable. With release sequence 5, scripts numbered 3 and 5 are kept and 6 is
            // dropped. Ordering by number and then name fixes the order in which they are written.
            var scripts = DB.DatabaseChangeScripts_GetChangeScripts(applicationId, null, Privobex.Data.YNIndicator.No).Where(s => s.Deployable_Id == deployableId).Where(s => s.Numeric_Release_Number <= seq).OrderBy(s => s.Numeric_Release_Number).ThenBy(s => s.Script_Name).ToList();
            // A null collection counts as empty. Ordering by key makes the blob layout independent
            // of the caller's order.
            var otherScripts = (additionalScripts ?? Enumerable.Empty<KeyValuePair<string, string>>()).OrderBy(s => s.Key).ToList();
            var application = DB.Applications_GetApplication(applicationId); // DB returns the row

            using (var ms = new SlimMemoryStream())
            {
                // leaveOpen is true, so disposing the deflate stream at the end of this block
                // flushes the compressed tail without closing ms, which the builder still has to
                // read.
                using (var dfs = new DeflateStream(ms, CompressionLevel.Optimal, true))
                using (var bw = new BinaryWriter(dfs, PrivobexLib.UTF8Encoding))
                {
                    // Layout read back by the generated program: count, then per script id,
                    // 16-byte GUID, modified ticks, numeric release number, release name, script
                    // name and text (null written as empty). Then the extra count and key/value
                    // pairs. BinaryWriter length-prefixes strings, and the reader must follow this
                    // exact order.
                    bw.Write(scripts.Count);
                    foreach (var script in scripts)
                    {
                        bw.Write(script.Script_Id);
                        bw.Write(script.Script_Guid.ToByteArray());
                        bw.Write(script.ModifiedOn_Date.Ticks);
                        bw.Write(script.Numeric_Release_Number);
                        bw.Write(script.Release_Name);
                        bw.Write(script.Script_Name);
                        bw.Write(script.Script_Text ?? string.Empty);
                    }
                    bw.Write(otherScripts.Count);
                    foreach (var script in otherScripts)
                    {
                        bw.Write(script.Key);
                        bw.Write(script.Value);
                    }
                }

                // Rewound after the writers are disposed, so the complete compressed data is read
                // from its start when embedded as a resource.
                ms.Position = 0;

                string targetPath = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString());

                // The dynamic assembly and every assembly loaded for it live in this domain, so
                // AppDomain.Unload in the finally block can release them. It shares the current
                // base directory and relative search path, so it probes the same files.
                var builderDomain = AppDomain.CreateDomain("BmDbUpdate" + Guid.NewGuid().ToString("N"), null, AppDomain.CurrentDomain.BaseDirectory, AppDomain.CurrentDomain.RelativeSearchPath, false);
                try
                {
                    // Loads the connection assembly into the new domain so the builder's FindType
                    // can locate the connection type by name there.
                    builderDomain.Load(connectionType.Assembly.GetName());

                    Directory.CreateDirectory(targetPath);

                    IEnumerable<Assembly> includedAssemblies = new[] { connectionType.Assembly, typeof(Util).Assembly, typeof(PrivobexLib).Assembly, typeof(ChangeScripter).Assembly, Assembly.Load("Privobex.BuildMaster.Web.Controls") }; // the web controls assembly (001) builds on this one: loaded by name
                    // Optional hook: a public static parameterless
                    // EnumerateChangeScripterAssemblies. It is used only when its return type is
                    // exactly IEnumerable<Assembly>. Union drops duplicates of the defaults.
                    var getAssemAssembliesMethod = connectionType.GetMethod("EnumerateChangeScripterAssemblies", BindingFlags.Public | BindingFlags.Static, null, Type.EmptyTypes, null);
                    if (getAssemAssembliesMethod != null && getAssemAssembliesMethod.ReturnType == typeof(IEnumerable<Assembly>))
                    {
                        includedAssemblies = ((IEnumerable<Assembly>)getAssemAssembliesMethod.Invoke(null, null)).Union(includedAssemblies);
                    }

                    // ChangeScripterBuilder derives from MarshalByRefObject, so this is a proxy,
                    // and each property set below crosses into the other domain.
                    var builder = (ChangeScripterBuilder)builderDomain.CreateInstanceAndUnwrap(typeof(ChangeScripterBuilder).Assembly.FullName, typeof(ChangeScripterBuilder).FullName);
                    builder.ConnectionTypeName = connectionType.FullName;
                    builder.ConnectionString = connectionString;
                    builder.ProductName = application.Application_Name;
                    builder.VersionNumber = releaseName;
                    builder.RedirectedAssemblies = ExtensionsManager.RedirectedAssemblies;
                    // Stream derives from MarshalByRefObject, so the builder reads ms through a
                    // proxy. ms has to stay open until GenerateChangeScripter returns, which the
                    // enclosing using ensures.
                    builder.ChangeScripts = ms;
                    builder.TargetPath = targetPath;
                    // Paths rather than Assembly objects are passed so the other domain reads the
                    // files itself. Dependency order makes the generated loader load referenced
                    // assemblies first.
                    builder.EmbeddedAssemblyFileNames = SortAssemblies(includedAssemblies).Select(a => a.Location).ToArray();

                    builder.GenerateChangeScripter();

                    var result = new SlimMemoryStream();
                    // The file name must match the one given to AssemblyBuilder.Save by the
                    // builder.
                    using (var fs = new FileStream(Path.Combine(targetPath, "bmdbupdate.exe"), FileMode.Open, FileAccess.Read, FileShare.Read, 4096, FileOptions.SequentialScan))
                    {
                        fs.CopyTo(result);
                        result.Position = 0;
                    }

                    return result;
                }
                finally
                {
                    // Delete failures are swallowed so the domain is still unloaded.
                    try { Directory.Delete(targetPath, true); } catch { }
                    AppDomain.Unload(builderDomain);
                }
            }
        }

        /// <summary>
        /// Depth-first ordering of the given assemblies so each comes after those of its references
        /// that are also in the set. References are matched by simple name, and references outside
        /// the set are ignored. Given [A, B] with A referencing B, visiting A adds B first, giving
        /// [B, A]; visiting B then finds it already present.
        /// </summary>
        private static IEnumerable<Assembly> SortAssemblies(IEnumerable<Assembly> assemblies)
        {
            var allAssemblies = assemblies.ToList();
            var sorted = new List<Assembly>(allAssemblies.Count);

            Action<Assembly> add = null;
            add = a =>
            {
                if (sorted.Contains(a))
                    return;

                foreach (var asmRef in a.GetReferencedAssemblies())
                {
                    var refAssem = allAssemblies.FirstOrDefault(s => s.GetName().Name == asmRef.Name);
                    if (refAssem != null)
                        add(refAssem);
                }

                if (!sorted.Contains(a))
                    sorted.Add(a);
            };

            foreach (var asm in allAssemblies)
                add(asm);

            return sorted;
        }
    }

    // needs to be in a separate class because it references reflection emit objects with those assemblies loaded
    // members need to be public instance members so they can be accessed by the isolated domain
    internal sealed class ChangeScripterBuilder : MarshalByRefObject
    {
        public string ConnectionTypeName { get; set; }
        public string ConnectionString { get; set; }
        public string ProductName { get; set; }
        public string VersionNumber { get; set; }
        public AssemblyName[] RedirectedAssemblies { get; set; }
        public Stream ChangeScripts { get; set; }
        public string TargetPath { get; set; }
        /// <summary>
        /// Full file paths, in dependency order. Each file is embedded under its file name alone.
        /// </summary>
        public string[] EmbeddedAssemblyFileNames { get; set; }

        /// <summary>
        /// Runs inside the isolated domain after every property has been set through the proxy. It
        /// writes TargetPath\bmdbupdate.exe.
        /// </summary>
        public void GenerateChangeScripter()
        {
            // Redirection is enabled before FindType so extension assemblies bind the same way as
            // in the host.
            Privobex.Extensibility.CoreRedirection.EnableAssemblyBinding(this.RedirectedAssemblies);

            var domain = AppDomain.CurrentDomain;
            var connectionType = this.FindType(this.ConnectionTypeName);

            var asmName = new AssemblyName("bmdbupdate");
            // Save-only access with TargetPath as the output directory; the module's file name
            // below must match the name passed to Save.
            var asm = domain.DefineDynamicAssembly(asmName, AssemblyBuilderAccess.Save, this.TargetPath);

            var module = asm.DefineDynamicModule("bmdbupdate", "bmdbupdate.exe");

            // generate Program class
            var progType = module.DefineType("Privobex.BuildMaster.Data.DatabaseUpdater.Program", TypeAttributes.Sealed, typeof(DatabaseUpdaterProgram<>).MakeGenericType(connectionType));
            // The constructor calls the base parameterless constructor, public or not. It then
            // assigns ConnectionString only when it is not blank, baking the string into the exe
            // as a literal; a blank value leaves the base default.
            var cons = progType.DefineConstructor(MethodAttributes.Public, CallingConventions.Standard, Type.EmptyTypes);
            var il = cons.GetILGenerator();
            il.Emit(OpCodes.Ldarg_0);
            il.Emit(OpCodes.Call, typeof(DatabaseUpdaterProgram<>).MakeGenericType(connectionType).GetConstructor(BindingFlags.Instance | BindingFlags.NonPublic | BindingFlags.Public, null, Type.EmptyTypes, null));
            if (!string.IsNullOrWhiteSpace(this.ConnectionString))
            {
                il.Emit(OpCodes.Ldarg_0);
                il.Emit(OpCodes.Ldstr, this.ConnectionString);
                il.Emit(OpCodes.Callvirt, typeof(DatabaseUpdaterProgram<>).MakeGenericType(connectionType).GetProperty("ConnectionString", BindingFlags.Public | BindingFlags.Instance).GetSetMethod());
            }
            il.Emit(OpCodes.Ret);

            ApplyVersionInfo(asm, this.ProductName);

            il = progType.DefineMethod("GetCreationTicks", MethodAttributes.Family | MethodAttributes.Virtual, CallingConventions.HasThis, typeof(long), Type.EmptyTypes).GetILGenerator();
            // The ticks are captured now, so the exe reports its generation time in UTC, not the
            // time it runs.
            il.Emit(OpCodes.Ldc_I8, DateTime.UtcNow.Ticks);
            il.Emit(OpCodes.Ret);

            il = progType.DefineMethod("GetReleaseName", MethodAttributes.Family | MethodAttributes.Virtual, CallingConventions.HasThis, typeof(string), Type.EmptyTypes).GetILGenerator();
            il.Emit(OpCodes.Ldstr, this.VersionNumber);
            il.Emit(OpCodes.Ret);

            // generate Startup class (which will be the entry point)
            var runType = module.DefineType("Privobex.BuildMaster.Data.DatabaseUpdater.Startup", TypeAttributes.Sealed);

            // add assembly resolve method; this has to be done before loading embedded assemblies in case they depend on other embedded assemblies
            var resolveMethod = runType.DefineMethod("ResolveAssembly", MethodAttributes.Static | MethodAttributes.Public, CallingConventions.Standard, typeof(Assembly), new[] { typeof(object), typeof(ResolveEventArgs) });
            // Bytes loaded with Assembly.Load(byte[]) have no probing path. References between
            // embedded assemblies are therefore satisfied by matching already-loaded assemblies by
            // simple name.
            this.GenerateAssemblyResolver(resolveMethod.GetILGenerator());

            var loadAssembliesMethod = runType.DefineMethod("LoadAssemblies", MethodAttributes.Static | MethodAttributes.Private, CallingConventions.Standard, typeof(void), new Type[0]);
            il = loadAssembliesMethod.GetILGenerator();
            // Local 0 holds the executing assembly, 1 the byte buffer and 2 the inflating stream.
            // GenerateAssemblyLoad depends on these slot numbers.
            il.DeclareLocal(typeof(Assembly));
            il.DeclareLocal(typeof(byte[]));
            il.DeclareLocal(typeof(Stream));
            il.Emit(OpCodes.Call, typeof(AppDomain).GetProperty("CurrentDomain").GetGetMethod()); // AppDomain.CurrentDomain.add_AssemblyResolve(ResolveAssembly);
            // A null target, because the handler is the static ResolveAssembly.
            il.Emit(OpCodes.Ldnull);
            il.Emit(OpCodes.Ldftn, resolveMethod);
            il.Emit(OpCodes.Newobj, typeof(ResolveEventHandler).GetConstructor(new Type[] { typeof(object), typeof(IntPtr) }));
            il.Emit(OpCodes.Callvirt, typeof(AppDomain).GetEvent("AssemblyResolve").GetAddMethod());
            il.Emit(OpCodes.Call, typeof(Assembly).GetMethod("GetExecutingAssembly", BindingFlags.Public | BindingFlags.Static));
            il.Emit(OpCodes.Stloc_0);

            // Emits one load sequence per file, in the given dependency order, into the same
            // LoadAssemblies body.
            foreach (string asmFilename in this.EmbeddedAssemblyFileNames)
            {
                int uncompressedSize;

                var ms = new SlimMemoryStream();
                using (var fs = new FileStream(asmFilename, FileMode.Open, FileAccess.Read, FileShare.Read, 4096, FileOptions.SequentialScan))
                using (var dfs = new DeflateStream(ms, CompressionLevel.Optimal, true))
                {
                    // The original size is kept so the generated code allocates an exact buffer.
                    // The int cast limits each file to under 2 GB.
                    uncompressedSize = (int)fs.Length;
                    fs.CopyTo(dfs);
                }

                ms.Position = 0;

                string asmResource = Path.GetFileName(asmFilename);
                // Only the file name is used, so the generated code finds the resource by that
                // name.
                module.DefineManifestResource(asmResource, ms, ResourceAttributes.Public);

                GenerateAssemblyLoad(il, asmResource, uncompressedSize);
            }
            il.Emit(OpCodes.Ret);

            // Program.Run creates a Program through the generated constructor and passes args to
            // the base instance Run, returning its int result.
            var runMethod = progType.DefineMethod("Run", MethodAttributes.Static | MethodAttributes.Public, CallingConventions.Standard, typeof(int), new Type[] { typeof(string[]) });
            il = runMethod.GetILGenerator();
            il.Emit(OpCodes.Newobj, cons);
            il.Emit(OpCodes.Ldarg_0);
            il.Emit(OpCodes.Call, typeof(DatabaseUpdaterProgram<>).MakeGenericType(connectionType).GetMethod("Run", BindingFlags.Public | BindingFlags.Instance));
            il.Emit(OpCodes.Ret);

            var startupRunMethod = runType.DefineMethod("Run", MethodAttributes.Static | MethodAttributes.Public, CallingConventions.Standard, typeof(int), new Type[] { typeof(string[]) });
            // NoInlining keeps Startup.Run a separate call, so the Program type and the base types
            // it uses are resolved only when Run is compiled, after Main has loaded the embedded
            // assemblies.
            startupRunMethod.SetImplementationFlags(MethodImplAttributes.NoInlining);
            il = startupRunMethod.GetILGenerator();
            il.Emit(OpCodes.Ldarg_0);
            il.Emit(OpCodes.Call, runMethod);
            il.Emit(OpCodes.Ret);

            var mainMethod = runType.DefineMethod("Main", MethodAttributes.Static | MethodAttributes.Public, CallingConventions.Standard, typeof(int), new Type[] { typeof(string[]) });
            il = mainMethod.GetILGenerator();
            // The loader must run first, because the types reached through Run come from the
            // embedded assemblies.
            il.Emit(OpCodes.Call, loadAssembliesMethod);
            il.Emit(OpCodes.Ldarg_0);
            il.Emit(OpCodes.Call, startupRunMethod);
            il.Emit(OpCodes.Ret);

            // The change script blob is read through the cross-domain proxy while the module is
            // being written.
            module.DefineManifestResource("ChangeScripts", this.ChangeScripts, ResourceAttributes.Public);

            // Both types must be created before the assembly can be saved.
            progType.CreateType();
            runType.CreateType();

            asm.SetEntryPoint(mainMethod, PEFileKinds.ConsoleApplication);
            asm.Save("bmdbupdate.exe");
        }

        /// <summary>
        /// Returns the first match across assemblies loaded in this domain, and throws
        /// InvalidOperationException when none has the name.
        /// </summary>
        private Type FindType(string name)
        {
            foreach (var a in AppDomain.CurrentDomain.GetAssemblies())
            {
                var type = a.GetType(name, false);
                if (type != null)
                    return type;
            }

            throw new InvalidOperationException();
        }

        private static void ApplyVersionInfo(AssemblyBuilder assembly, string productName)
        {
            var stringArg = new[] { typeof(string) };

            var attrib = new CustomAttributeBuilder(typeof(AssemblyFileVersionAttribute).GetConstructor(stringArg), new object[] { typeof(ChangeScripterBuilder).Assembly.GetName().Version.ToString() });
            assembly.SetCustomAttribute(attrib);

            attrib = new CustomAttributeBuilder(typeof(AssemblyVersionAttribute).GetConstructor(stringArg), new object[] { typeof(ChangeScripterBuilder).Assembly.GetName().Version.ToString() });
            assembly.SetCustomAttribute(attrib);

            attrib = new CustomAttributeBuilder(typeof(AssemblyTitleAttribute).GetConstructor(stringArg), new object[] { productName + " Standalone Database Updater" });
            assembly.SetCustomAttribute(attrib);

            attrib = new CustomAttributeBuilder(typeof(AssemblyCopyrightAttribute).GetConstructor(stringArg), new object[] { "Copyright © 2008-" + DateTime.UtcNow.Year.ToString() });
            assembly.SetCustomAttribute(attrib);

            attrib = new CustomAttributeBuilder(typeof(AssemblyDescriptionAttribute).GetConstructor(stringArg), new object[] { "Updates a database with the latest change scripts." });
            assembly.SetCustomAttribute(attrib);

            attrib = new CustomAttributeBuilder(typeof(AssemblyCompanyAttribute).GetConstructor(stringArg), new object[] { "Privobex, LLC" });
            assembly.SetCustomAttribute(attrib);

            attrib = new CustomAttributeBuilder(typeof(AssemblyProductAttribute).GetConstructor(stringArg), new object[] { productName });
            assembly.SetCustomAttribute(attrib);
        }

        /// <summary>
        /// The emitted resolver scans the domain's assemblies in order, returns the first with the
        /// requested simple name, and returns null when none matches, so the runtime reports the
        /// failure.
        /// </summary>
        private void GenerateAssemblyResolver(ILGenerator il)
        {
            il.DeclareLocal(typeof(Assembly[]));
            il.DeclareLocal(typeof(int));

            // int i = -1;
            il.EmitLoadInt32(-1);
            il.Emit(OpCodes.Stloc_1);

            // Assembly[] asms = AppDomain.CurrentDomain.GetAssemblies();
            il.Emit(OpCodes.Call, typeof(AppDomain).GetProperty("CurrentDomain").GetGetMethod());
            il.Emit(OpCodes.Callvirt, typeof(AppDomain).GetMethod("GetAssemblies"));
            il.Emit(OpCodes.Stloc_0);

            // while (true)
            var loop = il.DefineLabel();
            // The index starts at -1 because the increment comes first in each pass, so the first
            // comparison uses element 0.
            il.MarkLabel(loop);
            {
                // i++;
                il.Emit(OpCodes.Ldloc_1);
                il.EmitLoadInt32(1);
                il.Emit(OpCodes.Add);
                il.Emit(OpCodes.Stloc_1);

                // if incremented past end of array, return null;
                var inRange = il.DefineLabel();
                il.Emit(OpCodes.Ldloc_1);
                il.Emit(OpCodes.Ldloc_0);
                il.Emit(OpCodes.Ldlen);
                il.Emit(OpCodes.Conv_I4);
                // Blt jumps when i is below the array length. Otherwise the method returns null
                // before any out-of-range access.
                il.Emit(OpCodes.Blt, inRange);
                il.Emit(OpCodes.Ldnull);
                il.Emit(OpCodes.Ret);
                il.MarkLabel(inRange);

                il.Emit(OpCodes.Ldloc_0);
                il.Emit(OpCodes.Ldloc_1);
                il.Emit(OpCodes.Ldelem_Ref);
                il.Emit(OpCodes.Callvirt, typeof(Assembly).GetMethod("GetName", new Type[0]));
                il.Emit(OpCodes.Callvirt, typeof(AssemblyName).GetProperty("Name").GetGetMethod());

                // evaluate if (asm.GetName().Name == new AssemblyName(args.Name).Name)
                il.Emit(OpCodes.Ldarg_1);
                il.Emit(OpCodes.Callvirt, typeof(ResolveEventArgs).GetProperty("Name").GetGetMethod());
                il.Emit(OpCodes.Newobj, typeof(AssemblyName).GetConstructor(new[] { typeof(string) }));
                il.Emit(OpCodes.Callvirt, typeof(AssemblyName).GetProperty("Name").GetGetMethod());
                // The static string.Equals compares ordinally and case-sensitively. Brfalse
                // returns to the loop on a mismatch.
                il.Emit(OpCodes.Call, typeof(string).GetMethod("Equals", BindingFlags.Static | BindingFlags.Public, null, new[] { typeof(string), typeof(string) }, null));

                il.Emit(OpCodes.Brfalse, loop);

                // return asms[i]
                il.Emit(OpCodes.Ldloc_0);
                il.Emit(OpCodes.Ldloc_1);
                il.Emit(OpCodes.Ldelem_Ref);
                il.Emit(OpCodes.Ret);
            }
        }

        /// <summary>
        /// Appends to the LoadAssemblies body and expects locals 0 to 2 as declared there. The
        /// evaluation stack is left empty afterwards.
        /// </summary>
        private void GenerateAssemblyLoad(ILGenerator il, string asmResource, int uncompressedSize)
        {
            // Stream s = new DeflateStream(Assembly.GetExecutingAssembly().GetManifestResourceStream(...), CompressionMode.Decompress);
            il.Emit(OpCodes.Ldloc_0);
            il.Emit(OpCodes.Ldstr, asmResource);
            il.Emit(OpCodes.Callvirt, typeof(Assembly).GetMethod("GetManifestResourceStream", new[] { typeof(string) }));
            // 0 is CompressionMode.Decompress.
            il.EmitLoadInt32(0);
            il.Emit(OpCodes.Newobj, typeof(DeflateStream).GetConstructor(new[] { typeof(Stream), typeof(CompressionMode) }));
            il.Emit(OpCodes.Stloc_2);

            // byte[] asmData = new byte[...];
            il.EmitLoadInt32(uncompressedSize);
            il.Emit(OpCodes.Newarr, typeof(byte));
            il.Emit(OpCodes.Stloc_1);

            // s.Read(asmData, 0, ...);
            il.Emit(OpCodes.Ldloc_2);
            il.Emit(OpCodes.Ldloc_1);
            il.EmitLoadInt32(0);
            il.EmitLoadInt32(uncompressedSize);
            il.Emit(OpCodes.Callvirt, typeof(Stream).GetMethod("Read"));
            // The count of bytes read is discarded.
            il.Emit(OpCodes.Pop);

            // Assembly.Load(asmData);
            il.Emit(OpCodes.Ldloc_1);
            il.Emit(OpCodes.Call, typeof(Assembly).GetMethod("Load", BindingFlags.Static | BindingFlags.Public, null, new[] { typeof(byte[]) }, null));
            // The loaded Assembly is dropped because the resolver finds it later through
            // GetAssemblies.
            il.Emit(OpCodes.Pop);

            // s.Close();
            il.Emit(OpCodes.Ldloc_2);
            il.Emit(OpCodes.Callvirt, typeof(Stream).GetMethod("Close"));
        }
    }
}
