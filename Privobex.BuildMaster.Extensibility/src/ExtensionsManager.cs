/*
 * Loads BuildMaster extensions. It first loads the built-in BuildMasterExtensions assembly, then
 * each .bmx package in the extensions directory. Each package is extracted and checked in a
 * temporary AppDomain before it is loaded into the running domain. Initialize(string) must run
 * once before any query, and its static flags and reset event let GetExtensions block until that
 * run ends or rethrow its failure. The query methods filter components across the loaded
 * extensions and can merge in uninstalled components read from a remote XML catalog. Components
 * marked with MasksTypeAttribute replace the types they mask, and Persistence events are hooked so
 * stored objects are created as, and renamed back from, the masking type.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Reflection;
using System.Xml;
using System.Xml.Linq;
using Privobex.BuildMaster.Configuration;
using static Privobex.BuildMaster.Util;
using Privobex.Diagnostics;

namespace Privobex.BuildMaster.Extensibility
{
    /// <summary>
    /// Initializes, verifies, and loads custom BuildMaster extensions.
    /// </summary>
    public static class ExtensionsManager
    {
        /// <summary>
        /// Assigned only at the end of a successful private Initialize, so it stays null after a
        /// failure; GetExtensions checks initializationFailure before touching it.
        /// </summary>
        static BuildMasterExtension[] extensions;
        /// <summary>
        /// Holds the exception thrown during Initialize(string); every later GetExtensions call
        /// rethrows it wrapped in an InvalidOperationException.
        /// </summary>
        static Exception initializationFailure;
        /// <summary>
        /// While false, GetExtensions returns an empty array instead of waiting on the event.
        /// </summary>
        static bool initializationStarted;
        /// <summary>
        /// Set in Initialize's finally block whether loading succeeded or failed; it blocks
        /// reinitialization and enables extension lookup in the assembly resolver.
        /// </summary>
        static bool initializationCompleted2;
        /// <summary>
        /// Starts empty so the Union in GetAllComponents works when InitializeUninstalledComponents
        /// was never called or failed; it is only ever replaced as a whole array.
        /// </summary>
        static UninstalledExtensionComponent[] uninstalledComponents = new UninstalledExtensionComponent[0];
        /// <summary>
        /// Signalled and then disposed in Initialize's finally block; GetExtensions waits on it
        /// while locking the same object, so Dispose cannot run while a waiter is inside Wait.
        /// </summary>
        static System.Threading.ManualResetEventSlim initializationCompleted = new System.Threading.ManualResetEventSlim(false);

        /// <summary>
        /// Gets the path of the extensions directory used for loading extensions.
        /// </summary>
        public static string ExtensionsPath { get; private set; }
        /// <summary>
        /// Gets an Extension Component based on its type.
        /// </summary>
        /// <param name="componentType">Type of the component to retrieve.</param>
        /// <returns>The <see cref="ExtensionComponent"/> or null.</returns>
        public static ExtensionComponent GetComponent(Type componentType)
        {
            // Searches only installed, non-deprecated components and returns the first whose
            // ComponentType equals the argument, or null; it throws if initialization failed,
            // because it goes through GetExtensions.
            return GetAllComponents(true, false).FirstOrDefault(c => c.ComponentType == componentType);
        }
        /// <summary>
        /// Gets all custom extensions loaded in BuildMaster.
        /// </summary>
        /// <returns>All loaded non-BuildMaster extensions.</returns>
        public static IEnumerable<BuildMasterExtension> GetExtensions()
        {
            if (!initializationStarted)
                return new BuildMasterExtension[0];

            // After completion the event has been disposed, so the flag check must come first and
            // skip it.
            if (!initializationCompleted2)
            {
                // Holding the lock while waiting makes Initialize's Dispose, which takes the same
                // lock, wait until this thread has woken up.
                lock (initializationCompleted)
                    initializationCompleted.Wait();
            }

            if (initializationFailure != null)
                throw new InvalidOperationException("The extension manager could not be initialized.", initializationFailure);

            // Wraps the shared array so callers cannot replace its entries.
            return Array.AsReadOnly(extensions);
        }

        /// <summary>
        /// Returns a list of all installed and uninstalled components.
        /// </summary>
        /// <returns>A collection of all extension components.</returns>
        public static IEnumerable<ExtensionComponent> GetAllComponents()
        {
            return GetAllComponents(true, true);
        }
        /// <summary>
        /// Returns a list of all installed and uninstalled components.
        /// </summary>
        /// <param name="includeDeprecated">Include deprecated extension components.</param>
        /// <returns>A collection of all extension components.</returns>
        public static IEnumerable<ExtensionComponent> GetAllComponents(bool includeDeprecated, bool includeUninstalled)
        {
            // GetExtensions runs right away, so blocking or the failure exception happens at call
            // time; the filtering below is deferred until enumeration.
            IEnumerable<ExtensionComponent> components = GetExtensions().SelectMany(e => e.AllComponents);
            if (!includeDeprecated)
                components = components.Where(c => !c.IsDeprecated);

            // Union yields the installed components first and drops any uninstalled component with
            // the same type name under ordinal comparison, so an installed component wins over its
            // catalog entry.
            if (includeUninstalled)
                components = components.Union(uninstalledComponents, ExtensionComponentComparer.ComponentTypeNameOrdinal);

            return components;
        }
        /// <summary>
        /// Returns a list of components that implement the specified interface.
        /// </summary>
        /// <typeparam name="TExtensible">The interface that the components implement.</typeparam>
        /// <returns>Loaded components implementing the interface.</returns>
        public static IEnumerable<ExtensionComponent> GetComponentsByBaseClass<TExtensible>()
            where TExtensible : class, IExtensible
        {
            return GetComponentsByBaseClass<TExtensible>(true);
        }
        /// <summary>
        /// Returns a list of components that implement the specified interface.
        /// </summary>
        /// <typeparam name="TExtensible">The interface that the components implement.</typeparam>
        /// <param name="includeDeprecated">Include deprecated components that implement the interface.</param>
        /// <returns>A list of all components that implement the interface.</returns>
        public static IEnumerable<ExtensionComponent> GetComponentsByBaseClass<TExtensible>(bool includeDeprecated)
            where TExtensible : class, IExtensible
        {
            return GetComponentsByBaseClass<TExtensible>(includeDeprecated, false);
        }

        /// <summary>
        /// Returns a list of components that implement the specified interface.
        /// </summary>
        /// <typeparam name="TExtensible">The interface that the components implement.</typeparam>
        /// <param name="includeDeprecated">Include deprecated components that implement the interface.</param>
        /// <param name="includeUninstalled">Include uninstalled components.</param>
        /// <returns>A list of all components that implement the interface.</returns>
        public static IEnumerable<ExtensionComponent> GetComponentsByBaseClass<TExtensible>(bool includeDeprecated, bool includeUninstalled)
            where TExtensible : class, IExtensible
        {
            // Matches on ComponentBaseType, not the concrete type; components whose ComponentType
            // is null are excluded, which removes uninstalled entries whose base type could not be
            // resolved.
            return GetAllComponents(includeDeprecated, includeUninstalled)
                .Where(c => c.ComponentType != null && typeof(TExtensible).IsAssignableFrom(c.ComponentBaseType));
        }
        /// <summary>
        /// Returns a list of components with the specified properties.
        /// </summary>
        /// <typeparam name="TProperties">The specific type of the custom attribute.</typeparam>
        /// <returns>Loaded components with the specified custom attribute, or an empty array if none found.</returns>
        public static IEnumerable<ExtensionComponent<TProperties>> GetComponentsByProperties<TProperties>()
            where TProperties : ExtensionPropertiesAttribute
        {
            return GetComponentsByProperties<TProperties>(true);
        }
        /// <summary>
        /// Returns a list of components with the specified properties.
        /// </summary>
        /// <typeparam name="TProperties">The specific type of the custom attribute.</typeparam>
        /// <param name="includeDeprecated">Include deprecated components with the custom attribute.</param>
        /// <returns>Loaded components with the specified custom attribute, or an empty array if none found.</returns>
        public static IEnumerable<ExtensionComponent<TProperties>> GetComponentsByProperties<TProperties>(bool includeDeprecated)
            where TProperties : ExtensionPropertiesAttribute
        {
            // Searches only loaded extensions, so uninstalled catalog components never appear
            // here, and OfType keeps only components built with exactly this TProperties type
            // argument.
            IEnumerable<ExtensionComponent<TProperties>> components = GetExtensions().SelectMany(e => e.AllComponents.OfType<ExtensionComponent<TProperties>>());
            if (!includeDeprecated)
                components = components.Where(c => !c.IsDeprecated);

            return components;
        }
        /// <summary>
        /// Expected once at startup: a null or empty path throws ArgumentNullException, and a call
        /// after a finished run throws whatever that run's outcome was. A failure is recorded and
        /// rethrown, and the finally block marks completion in both cases so waiting threads wake
        /// up and see the result.
        /// </summary>
        public static void Initialize(string extensionsPath)
        {
            if (string.IsNullOrEmpty(extensionsPath))
                throw new ArgumentNullException("extensionsPath");
            if (initializationCompleted2)
                throw new InvalidOperationException("The extensions manager has already been initialized; the application must be restarted in order to reinitialize.");

            ExtensionsPath = extensionsPath;

            Logger.Debug("Extensions path is " + extensionsPath);

            // don't really care about memory models in a pre-startup initialization scenario; pretty much guaranteed to be single-threaded at this point
            initializationStarted = true;
            try
            {
                // Redirection is enabled in this domain before any extension assembly is loaded
                // into it.
                CoreRedirection.EnableAssemblyBinding();
                Initialize();
            }
            catch (Exception ex)
            {
                initializationFailure = ex;
                throw;
            }
            finally
            {
                // The flag is set before the event is signalled, so woken threads and later
                // callers take the fast path that no longer touches the event.
                initializationCompleted2 = true;
                initializationCompleted.Set();

                // Disposal waits for the lock, so any thread currently blocked in Wait returns
                // first.
                lock (initializationCompleted)
                    initializationCompleted.Dispose();
            }
        }
        /// <summary>
        /// Fetches the component catalog XML over HTTP, independently of Initialize. Any network,
        /// timeout or parse error is logged as a warning, and the previous uninstalledComponents
        /// array is left in place.
        /// </summary>
        public static void InitializeUninstalledComponents(string componentsUrl)
        {
            Logger.Debug("Loading extension components XML from: " + componentsUrl);

            try
            {
                var request = (HttpWebRequest)WebRequest.Create(componentsUrl);
                // Timeout is in milliseconds.
                request.Timeout = 4000; //4 seconds
                request.AutomaticDecompression = DecompressionMethods.GZip;
                XDocument doc;
                using (var response = (HttpWebResponse)request.GetResponse())
                using (var stream = response.GetResponseStream())
                using (var reader = XmlReader.Create(stream, new XmlReaderSettings { DtdProcessing = DtdProcessing.Ignore, XmlResolver = null, IgnoreWhitespace = true }))
                    doc = XDocument.Load(reader);

                // ToArray runs the lazy iterator inside the try block. If the root element is
                // missing, the resulting NullReferenceException lands in the catch below and the
                // field is not replaced.
                uninstalledComponents = LoadUninstalledComponents(doc).ToArray();
            }
            catch (Exception ex)
            {
                Logger.Warning("There was an error attempting to load extension components XML: " + ex.Message);
            }
        }

        /// <summary>
        /// Parses each extensionComponent element on its own: a malformed element is logged and
        /// skipped without stopping the others.
        /// </summary>
        private static IEnumerable<UninstalledExtensionComponent> LoadUninstalledComponents(XDocument doc)
        {
            foreach (var element in doc.Element("extensionComponents").Elements("extensionComponent"))
            {
                UninstalledExtensionComponent comp = null;
                try
                {
                    //Validate sdk version
                    if (Version.Parse(element.Element("sdkReleaseNumber").Value) < new Version(4, 0))
                        continue;

                    // The base type name is resolved inside the BuildMasterCore assembly, and
                    // Type.GetType returns null when it is not found, so the component can end up
                    // with a null base type. A missing tags or implementedInterfaces element
                    // throws, which skips the component; the interface list is split on commas and
                    // not trimmed.
                    comp = new UninstalledExtensionComponent(Type.GetType(element.Element("baseTypeName").Value + ",BuildMasterCore"),
                        (string)element.Element("typeName"),
                        (string)element.Element("extensionName"),
                        (string)element.Element("assemblyName"),
                        (string)element.Element("name"),
                        (string)element.Element("description"),
                        element.Element("tags").Elements("tag").Select(t => (string)t).ToArray(),
                        element.Element("implementedInterfaces").Value.Split(new[] { ',' }));
                }
                catch (Exception ex)
                {
                    Logger.Warning("Could not load extension component from XML document: " + ex.Message);
                }
                // comp is null only when the constructor or parsing threw.
                if (comp != null)
                    yield return comp;
            }
        }

        private static void Initialize()
        {
            Logger.Debug("Initializing extensions...");
            // The resolver is attached before anything loads, so dependency requests raised while
            // extensions are loading can be answered from assemblies already in the domain.
            AppDomain.CurrentDomain.AssemblyResolve += CurrentDomain_AssemblyResolve;

            var temp = new List<BuildMasterExtension>();

            // The built-in assembly is added first and loaded with the flag set to true, unlike
            // the .bmx extensions below.
            temp.Add(InitializeInclusedAssembly(Assembly.Load("BuildMasterExtensions")));
            temp.AddRange(InitializeAssemblies());

            // This call also removes the masked components from their extensions, and that happens
            // before the array is published.
            var overrides = GetMaskedTypes(temp);
            if (overrides.Count > 0)
            {
                // Keys have the form "TypeName,AssemblyName" of a masked type. When persistence
                // asks for such a type, an instance of the masking type is created through its
                // parameterless constructor.
                Persistence.CreatePersistentObject += (s, e) =>
                {
                    Type objType;
                    if (overrides.TryGetValue(e.TypeName + "," + e.AssemblyName, out objType))
                        e.Instance = Activator.CreateInstance(objType);
                };
                // This is the reverse mapping: when a masking type is persisted, its name is
                // rewritten to the masked type's, so stored data keeps naming the original type.
                Persistence.TranslatePersistentType += (s, e) =>
                {
                    // Splitting with a limit of 2 keeps any commas in the assembly part, so the
                    // key "A.B,Asm" becomes ["A.B", "Asm"].
                    string[] overridenType = overrides.Where(p => p.Value == e.OriginalType).Select(p => p.Key.Split(new[] { ',' }, 2)).FirstOrDefault();
                    if (overridenType != null)
                    {
                        e.TypeName = overridenType[0];
                        e.AssemblyName = overridenType[1];
                    }
                };
            }

            extensions = temp.ToArray();

            Logger.Information("Extensions Manager initializing complete.");
        }

        private static Assembly CurrentDomain_AssemblyResolve(object sender, ResolveEventArgs args)
        {
            // While initialization is running, calling GetExtensions from this handler would wait
            // on the event that the same thread must still set, so extension lookup is skipped
            // until completion.
            var extensionAssembly = initializationCompleted2 ? GetExtensionAssembly(args.Name) : null;
            if (extensionAssembly != null)
                return extensionAssembly;

            // try to find an already loaded assembly matching this reference; need to do this explicitly because Load* methods will try to load again during bind/verify
            foreach (var asm in AppDomain.CurrentDomain.GetAssemblies())
                if (asm.FullName == args.Name)
                    return asm;

            return null;
        }

        private static BuildMasterExtension InitializeInclusedAssembly(Assembly inclusedAssembly)
        {
            var assemblyName = inclusedAssembly.GetName().Name;
            // The built-in assembly has no package file, so its simple name is used for both the
            // extension path and the assembly path.
            return BuildMasterExtension.Load(inclusedAssembly, ExtensionLoadResult.FromSuccessfulLoad(assemblyName, assemblyName), true);
        }

        /// <summary>
        /// Verification happens in a separate domain; here every result becomes one
        /// BuildMasterExtension. Results that failed verification and assemblies that throw on
        /// LoadFrom are kept as failed entries, so the list has exactly one entry per result.
        /// </summary>
        private static List<BuildMasterExtension> InitializeAssemblies()
        {
            var loadedExtensions = new List<BuildMasterExtension>();

            foreach (var loadResult in ExtensionsVerifier.GetAssemblyLoadResults(ExtensionsPath))
            {
                string extensionName = Path.GetFileNameWithoutExtension(loadResult.ExtensionPath);
                if (!loadResult.Loaded)
                {
                    Logger.Debug(string.Format("Skipping {0} extension...", extensionName));
                    loadedExtensions.Add(BuildMasterExtension.FailedLoad(loadResult, false));
                    continue;
                }

                Logger.Debug(string.Format("Loading {0} extension...", extensionName));

                try
                {
                    // Loads the DLL from the extraction directory that the verifier produced.
                    var asm = Assembly.LoadFrom(loadResult.AssemblyPath);
                    loadedExtensions.Add(BuildMasterExtension.Load(asm, loadResult, false));
                }
                catch (Exception ex)
                {
                    Logger.Debug("Error loading {0}: {1}", new object[] { loadResult.AssemblyPath, ex.Message });
                    var failedResult = ExtensionLoadResult.FromFailedLoad(loadResult.ExtensionPath, loadResult.AssemblyPath, new[] { ex });
                    loadedExtensions.Add(BuildMasterExtension.FailedLoad(failedResult, false));
                }
            }

            return loadedExtensions;
        }

        /// <summary>
        /// A component becomes a mask only when it has at least one MasksTypeAttribute and every
        /// one of them reports IsMasked for the running version. The result maps each masked type
        /// name to its masking type.
        /// </summary>
        private static Dictionary<string, Type> GetMaskedTypes(IEnumerable<BuildMasterExtension> extensions)
        {
            // The version of this assembly is used as the running BuildMaster version.
            var buildMasterVersion = typeof(ExtensionsManager).Assembly.GetName().Version;

            var maskingTypes = extensions
                .SelectMany(e => e.AllComponents)
                .Select(c => new
                {
                    Type = c.ComponentType,
                    Attributes = Privobex.BuildMaster.Util.Reflection.GetCustomAttributes<MasksTypeAttribute>(c.ComponentType)
                })
                .Where(t => t.Attributes != null && t.Attributes.Any() && t.Attributes.All(attr => attr.IsMasked(buildMasterVersion)));

            var overrides = new Dictionary<string, Type>();
            foreach (var maskingType in maskingTypes)
                overrides[maskingType.Attributes.First().MaskedTypeName] = maskingType.Type;

            foreach (var extension in extensions)
            {
                // Builds the same "FullName,AssemblySimpleName" key format, and ToList
                // materializes the matches before RemoveComponents changes AllComponents.
                var maskedComponents = extension.AllComponents
                    .Where(c => overrides.ContainsKey(c.ComponentType.FullName + "," + c.ComponentType.Assembly.GetName().Name))
                    .ToList();

                if (maskedComponents.Count > 0)
                    extension.RemoveComponents(maskedComponents);
            }

            return overrides;
        }

        private static Assembly GetExtensionAssembly(string fullOrPartialName)
        {
            // Accepts either a simple or a full assembly name and returns the first matching
            // extension assembly, or null.
            return GetExtensions()
                .Where(e => e.Assembly != null && (e.Assembly.GetName().Name == fullOrPartialName || e.Assembly.FullName == fullOrPartialName))
                .Select(e => e.Assembly)
                .FirstOrDefault();
        }
    }

    /// <summary>
    /// Derives from MarshalByRefObject so the instance created in the temporary domain is called
    /// through a proxy, and the work runs inside that domain.
    /// </summary>
    internal sealed class ExtensionsVerifier : MarshalByRefObject
    {
        /// <summary>
        /// Runs three checks and throws on the first that fails. A deprecation attribute fails the
        /// assembly only when ErrorIfUsed is set, a minimum-version attribute fails it when the
        /// host is older, and a reference to BuildMasterCore older than 4.0.0 is treated as
        /// deprecated.
        /// </summary>
        public static void VerifyAssembly(Assembly asm)
        {
            var localVersion = typeof(ExtensionsVerifier).Assembly.GetName().Version;

            var deprecation = Privobex.BuildMaster.Util.Reflection.GetCustomAttribute<DeprecatedInBuildMasterVersionAttribute>(asm);
            if (deprecation != null && localVersion >= deprecation.DeprecatedVersion && deprecation.ErrorIfUsed)
                throw new DeprecatedExtensionException(deprecation.DeprecatedVersion, asm);

            var requirement = Privobex.BuildMaster.Util.Reflection.GetCustomAttribute<RequiredBuildMasterVersionAttribute>(asm);
            if (requirement != null && localVersion < requirement.MinimumVersion)
                throw new ExtensionNotSupportedException(requirement.MinimumVersion);

            var coreReference = asm.GetReferencedAssemblies().Where(n => n.Name == "BuildMasterCore").FirstOrDefault();

            if (coreReference != null && coreReference.Version < new Version(4, 0, 0))
                throw new DeprecatedExtensionException(new Version(4, 0, 0), asm);
        }
        public static ExtensionLoadResult[] GetAssemblyLoadResults(string extensionsPath)
        {
            // A missing directory yields no results and creates no domain.
            if (!Directory.Exists(extensionsPath))
                return new ExtensionLoadResult[0];

            // setup a temporary appdomain because the typeloadexception caused by binding redirect failures will lock the assembly and kill BuildMaster. 
            // with this DoCallback stuff, we can isolate any typeloadexceptions.
            var setup = AppDomain.CurrentDomain.SetupInformation;
            var evidence = AppDomain.CurrentDomain.Evidence;
            // The new domain reuses the current domain's evidence and setup.
            var current = AppDomain.CreateDomain("ExtensionsVerifierDomain", evidence, setup);
            try
            {
                // Binding redirection has to be enabled inside the new domain too, since its
                // settings do not carry over.
                current.DoCallBack(CoreRedirection.EnableAssemblyBinding);
                // The call runs in the temporary domain, so every LoadFrom done during
                // verification stays there and goes away with Unload.
                return ((ExtensionsVerifier)current.CreateInstanceAndUnwrap(typeof(ExtensionsVerifier).Assembly.FullName, typeof(ExtensionsVerifier).FullName)).GetAssemblyLoadResultsInternal(extensionsPath);
            }
            finally
            {
                // Runs even if verification throws, so the temporary domain never outlives this
                // call.
                AppDomain.Unload(current);
            }
        }

        public ExtensionLoadResult[] GetAssemblyLoadResultsInternal(string path)
        {
            // Packages are extracted under the working directory in ExtTemp, one subfolder per
            // extension name.
            string shadowRoot = Path.Combine(CoreConfig.BaseWorkingDirectory, "ExtTemp");
            Directory.CreateDirectory(shadowRoot);

            var loadResults = new System.Collections.Concurrent.ConcurrentBag<ExtensionLoadResult>();

            // Packages are verified in parallel, so the order of results is not fixed; null
            // results are dropped.
            System.Threading.Tasks.Parallel.ForEach(
                Directory.EnumerateFiles(path, "*.bmx").Where(p => p.EndsWith(".bmx", StringComparison.OrdinalIgnoreCase)),
                f =>
                {
                    var result = VerifyExtensionInternal(f, shadowRoot);
                    if (result != null)
                        loadResults.Add(result);
                });

            return loadResults.ToArray();
        }

        /// <summary>
        /// Works in two phases: extract the package if the extracted copy is stale, then load and
        /// verify the DLL. Extraction failure gives a failed result with no assembly path, a
        /// package without its DLL gives null and is ignored, and verification errors give a failed
        /// result.
        /// </summary>
        private static ExtensionLoadResult VerifyExtensionInternal(string bmxFileName, string shadowRoot)
        {
            string extensionName = Path.GetFileNameWithoutExtension(bmxFileName);
            string extractedDirectory = Path.Combine(shadowRoot, extensionName);

            // attempt to unzip the extension into the shadow directory
            try
            {
                // Extraction is skipped when the directory already mirrors the package exactly.
                if (!IsUpToDate(bmxFileName, extractedDirectory))
                {
                    Privobex.IO.DirectoryEx.Create(extractedDirectory);

                    bool cleared = false;
                    int retries = 0;

                    // Clearing is retried at one-second intervals. The 100th failure throws
                    // instead of sleeping, so it gives up after about 99 seconds of waiting.
                    do
                    {
                        try
                        {
                            Privobex.IO.DirectoryEx.Clear(extractedDirectory);
                            cleared = true;
                        }
                        catch (Exception ex)
                        {
                            retries++;
                            if (retries >= 100)
                                throw new IOException(string.Format("The extension temporary directory ({0}) could not be cleared. A file in the directory may be locked.", shadowRoot), ex);
                            else
                                System.Threading.Thread.Sleep(1000);
                        }
                    }
                    while (!cleared);

                    // do not attempt to unzip the BuildMaster base assemblies!
                    PrivobexLib.Util.Zip.Extract(bmxFileName, extractedDirectory, e => IsNotSdkAssembly(e));
                }
            }
            catch (Exception ex)
            {
                return ExtensionLoadResult.FromFailedLoad(
                    bmxFileName,
                    null,
                    new[]
                    {
                        new FileLoadException(string.Format("The contents of extension {0} could not be extracted: {1}", Path.GetFileName(bmxFileName), ex.Message), ex)
                    });
            }

            string assemblyPath = null;
            try
            {
                // The DLL must be named after the package, so Foo.bmx must contain Foo.dll at its
                // root.
                assemblyPath = Path.Combine(extractedDirectory, extensionName + ".dll");
                if (!File.Exists(assemblyPath))
                    return null;

                ExtensionsVerifier.VerifyAssembly(Assembly.LoadFrom(assemblyPath));

                return ExtensionLoadResult.FromSuccessfulLoad(bmxFileName, assemblyPath);
            }
            catch (ReflectionTypeLoadException typeLoadEx)
            {
                // Each loader exception is reported separately rather than the wrapping exception.
                return ExtensionLoadResult.FromFailedLoad(bmxFileName, assemblyPath, typeLoadEx.LoaderExceptions);
            }
            catch (Exception ex)
            {
                return ExtensionLoadResult.FromFailedLoad(bmxFileName, assemblyPath, new[] { ex });
            }
        }
        /// <summary>
        /// Returns true only when the files on disk map one-to-one to the package's file entries,
        /// excluding SDK assemblies, with equal size and last-write time.
        /// </summary>
        private static bool IsUpToDate(string zipFileName, string directoryRoot)
        {
            if (!Directory.Exists(directoryRoot))
                return false;

            using (var zip = new ICSharpCode.SharpZipLib.Zip.ZipFile(zipFileName))
            {
                // Keys are case-insensitive, matching path behaviour on Windows.
                var entries = new Dictionary<string, ICSharpCode.SharpZipLib.Zip.ZipEntry>((int)zip.Count, StringComparer.OrdinalIgnoreCase);

                foreach (ICSharpCode.SharpZipLib.Zip.ZipEntry e in zip)
                {
                    if (e.IsFile && IsNotSdkAssembly(e))
                        entries[e.Name] = e;
                }

                int entryCounter = 0;
                // The offset skips the root and one separator: for the root "C:\X\Foo" (8
                // characters) it is 9, so "C:\X\Foo\lib\a.dll" becomes "lib/a.dll", matching the
                // forward-slash names in the package.
                int indexOffset = directoryRoot.Length;
                if (!directoryRoot.EndsWith("\\") && !directoryRoot.EndsWith("/"))
                    indexOffset++;

                foreach (var file in Directory.EnumerateFiles(directoryRoot, "*.*", SearchOption.AllDirectories))
                {
                    var relativePath = file.Substring(indexOffset).Replace('\\', '/');

                    var entry = entries.GetValueOrDefault(relativePath);
                    // Any file on disk that the package does not contain makes the copy stale.
                    if (entry == null)
                        return false;

                    var fileInfo = Privobex.IO.FileEx.GetInfo(file);
                    if (fileInfo.Size != entry.Size || fileInfo.LastWriteTimeUtc != entry.DateTime)
                        return false;

                    entryCounter++;
                }

                // Each disk file matched a distinct entry, so a lower count means some entries
                // were never extracted.
                if (entryCounter != entries.Count)
                    return false;
            }

            return true;
        }
        private static bool IsNotSdkAssembly(ICSharpCode.SharpZipLib.Zip.ZipEntry zipEntry)
        {
            // do not attempt to unzip the BuildMaster base assemblies!
            var entryName = zipEntry.Name;
            // Whole entry names are compared, so only root-level entries are excluded;
            // "lib/BuildMasterCore.dll" would not match.
            return !entryName.Equals("BuildMasterCore.dll", StringComparison.OrdinalIgnoreCase)
                && !entryName.Equals("BuildMaster.Web.Controls.dll", StringComparison.OrdinalIgnoreCase)
                && !entryName.Equals("PrivobexLib.dll", StringComparison.OrdinalIgnoreCase)
                && !entryName.Equals("ICSharpCode.SharpZipLib.dll", StringComparison.OrdinalIgnoreCase);
        }
    }
}
