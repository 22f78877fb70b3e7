// Replacement for the maker's Privobex.Core library: only the members this product calls.
using System.IO;
using System.IO.Compression;
using System.Reflection;

namespace Privobex.Extensibility;

/// <summary>
/// Loads a product's extensions (its built-in extension assembly and the packages in its extensions folder)
/// and finds their component types; also finds types that may live in loaded extension assemblies.
/// </summary>
public sealed class PrivobexExtensionsManager
{
    private readonly ExtensionsManagerConfiguration config;
    private readonly object sync = new();
    private string[] builtInAssemblyNames = [];
    private volatile IReadOnlyList<PrivobexExtension> extensions;

    public PrivobexExtensionsManager(ExtensionsManagerConfiguration config)
    {
        this.config = config ?? throw new ArgumentNullException(nameof(config));
        this.RedirectedAssemblies = (config.RedirectedAssemblyNames ?? []).Select(n => new AssemblyName(n)).ToArray();
    }

    public event EventHandler ExtensionsReloaded;

    public AssemblyName[] RedirectedAssemblies { get; }

    /// <summary>Loads the built-in assemblies (by name, or from the built-in path) and the extension packages.</summary>
    public void Initialize(params string[] builtInAssemblyNames)
    {
        this.builtInAssemblyNames = builtInAssemblyNames ?? [];
        CoreRedirection.EnableAssemblyBinding(this.RedirectedAssemblies);
        this.extensions = this.Load();
    }

    /// <summary>Loads everything again and raises <see cref="ExtensionsReloaded"/>.</summary>
    public void Reload()
    {
        this.extensions = this.Load();
        this.ExtensionsReloaded?.Invoke(this, EventArgs.Empty);
    }

    public IEnumerable<PrivobexExtension> GetExtensions() => this.Extensions;

    public IEnumerable<ExtensionComponent> GetAllComponents(ExtensionComponentFilterOptions options = default)
        => this.Extensions.SelectMany(e => e.AllComponents).Where(c => this.Include(c, options));

    public IEnumerable<ExtensionComponent> GetComponentsByBaseClass<TExtensible>(ExtensionComponentFilterOptions options = default)
        => this.GetAllComponents(options).Where(c => typeof(TExtensible).IsAssignableFrom(c.ComponentType));

    public ExtensionComponent GetComponent(Type componentType)
        => this.Extensions.SelectMany(e => e.AllComponents).FirstOrDefault(c => c.ComponentType == componentType);

    /// <summary>One instance of each component of <typeparamref name="T"/> (services, languages).</summary>
    public IEnumerable<T> GetSingletons<T>() where T : class
    {
        lock (this.sync)
        {
            return this.GetComponentsByBaseClass<T>(ExtensionComponentFilterOptions.IncludeUnconfigured)
                .Select(c => this.singletons.TryGetValue(c.ComponentType, out var s) ? s : this.singletons[c.ComponentType] = Activator.CreateInstance(c.ComponentType, true))
                .Cast<T>()
                .ToList();
        }
    }
    private readonly Dictionary<Type, object> singletons = [];

    public bool IsExtensibleType(Type type) => type != null && this.GetComponentBaseType(type) != null;

    /// <summary>The extensible base type <paramref name="componentType"/> derives from; null when none.</summary>
    public Type GetComponentBaseType(Type componentType)
        => componentType == null ? null : (this.config.ExtensibleTypes ?? []).FirstOrDefault(t => t.IsAssignableFrom(componentType));

    private IReadOnlyList<PrivobexExtension> Extensions => this.extensions ?? throw new InvalidOperationException("The extensions manager has not been initialized.");

    private bool Include(ExtensionComponent component, ExtensionComponentFilterOptions options)
        => this.config.ComponentFilter?.Invoke(component) ?? true;

    private IReadOnlyList<PrivobexExtension> Load()
    {
        var loaded = new List<PrivobexExtension>();
        var seen = new HashSet<string>(StringComparer.OrdinalIgnoreCase);

        foreach (var name in this.builtInAssemblyNames)
        {
            var extension = this.LoadBuiltIn(name);
            if (extension != null && seen.Add(extension.Name))
                loaded.Add(extension);
        }

        foreach (var package in this.GetPackageFiles())
        {
            var name = Path.GetFileNameWithoutExtension(package);
            if (seen.Add(name))
                loaded.Add(this.LoadPackage(package, name));
        }

        foreach (var extension in loaded.Where(e => e.Assembly != null))
        {
            foreach (var type in GetLoadableTypes(extension.Assembly))
            {
                if (!type.IsClass || type.IsAbstract || type.IsGenericTypeDefinition || !type.IsPublic && !type.IsNestedPublic)
                    continue;
                var baseType = this.GetComponentBaseType(type);
                if (baseType != null)
                    extension.Add(new ExtensionComponent(extension, type, baseType));
            }
        }

        return loaded;
    }

    private PrivobexExtension LoadBuiltIn(string assemblyName)
    {
        var assembly = AppDomain.CurrentDomain.GetAssemblies().FirstOrDefault(a => string.Equals(a.GetName().Name, assemblyName, StringComparison.OrdinalIgnoreCase));
        string path = null;
        try
        {
            if (assembly == null && !string.IsNullOrEmpty(this.config.BuiltInExtensionsPath))
            {
                path = Path.Combine(this.config.BuiltInExtensionsPath, assemblyName + ".dll");
                if (File.Exists(path))
                    assembly = Assembly.LoadFrom(path);
            }
            assembly ??= Assembly.Load(assemblyName);
        }
        catch (Exception ex) when (ex is FileNotFoundException or FileLoadException or BadImageFormatException)
        {
            return null;
        }
        return new PrivobexExtension(assemblyName, path ?? SafeLocation(assembly), assembly, ExtensionLoadResult.FromSuccessfulLoad(SafeLocation(assembly), assembly.GetName().Version));
    }

    private IEnumerable<string> GetPackageFiles()
    {
        var dir = this.config.ExtensionsPath;
        if (string.IsNullOrEmpty(dir) || !Directory.Exists(dir))
            return [];
        var extensions = this.config.FileExtensions ?? [];
        return Directory.GetFiles(dir)
            .Where(f => extensions.Any(e => f.EndsWith(e, StringComparison.OrdinalIgnoreCase)))
            .OrderBy(f => f, StringComparer.OrdinalIgnoreCase);
    }

    /// <summary>Extracts a package (zip) to the temp path and loads the assembly named like the package.</summary>
    private PrivobexExtension LoadPackage(string packagePath, string name)
    {
        try
        {
            var target = Path.Combine(this.config.ExtensionsTempPath ?? Path.GetTempPath(), name);
            if (Directory.Exists(target))
                Directory.Delete(target, true);
            Directory.CreateDirectory(target);
            ZipFile.ExtractToDirectory(packagePath, target);

            var assemblyPath = Directory.GetFiles(target, name + ".dll", SearchOption.AllDirectories).FirstOrDefault()
                ?? throw new FileNotFoundException("The package does not contain " + name + ".dll.");
            var assembly = Assembly.LoadFrom(assemblyPath);
            var version = assembly.GetName().Version;
            if (this.config.MinimumExtensionVersion != null && version < this.config.MinimumExtensionVersion)
                return new PrivobexExtension(name, packagePath, null, ExtensionLoadResult.FromFailedLoad(assemblyPath, new InvalidOperationException($"{name} {version} is older than the minimum version {this.config.MinimumExtensionVersion}.")));
            return new PrivobexExtension(name, packagePath, assembly, ExtensionLoadResult.FromSuccessfulLoad(assemblyPath, version));
        }
        catch (Exception ex) when (ex is IOException or InvalidDataException or UnauthorizedAccessException or BadImageFormatException)
        {
            return new PrivobexExtension(name, packagePath, null, ExtensionLoadResult.FromFailedLoad(null, ex));
        }
    }

    private static IEnumerable<Type> GetLoadableTypes(Assembly assembly)
    {
        try
        {
            return assembly.GetTypes();
        }
        catch (ReflectionTypeLoadException ex)
        {
            return ex.Types.Where(t => t != null);
        }
    }

    private static string SafeLocation(Assembly assembly)
    {
        try
        {
            return assembly.IsDynamic ? null : assembly.Location;
        }
        catch (NotSupportedException)
        {
            return null;
        }
    }

    /// <summary>
    /// Resolves "Full.Type.Name,AssemblyName": first through the runtime's loader, then by the full
    /// name among the assemblies already loaded (extensions are loaded into the process).
    /// </summary>
    public static Type GetPossiblyExtensibleType(string typeName)
    {
        if (string.IsNullOrEmpty(typeName))
            throw new ArgumentNullException(nameof(typeName));

        var type = Type.GetType(typeName, false);
        if (type != null)
            return type;

        var fullName = typeName.Split(',')[0].Trim();
        foreach (var assembly in AppDomain.CurrentDomain.GetAssemblies())
        {
            type = assembly.GetType(fullName, false);
            if (type != null)
                return type;
        }

        throw new TypeLoadException("Type " + typeName + " could not be found.");
    }
}
