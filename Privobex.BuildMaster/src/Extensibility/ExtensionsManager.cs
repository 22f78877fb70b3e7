/*
 * Exposes one process-wide extension manager for BuildMaster. It is created lazily from the paths
 * given to SetEnvironmentConfiguration, and component and service queries are forwarded to it.
 * Operations and variable functions are also indexed by script alias in two lazily built
 * dictionaries, which TryGetOperation and TryGetVariableFunction search by alias and then by
 * script namespace. When the manager reports a reload, both dictionaries are replaced with fresh
 * lazies, so the next lookup rebuilds them from the reloaded components. The environment paths are
 * read only when the manager is first created, so they must be set before anything touches it.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Frozen;
using System.Collections.Generic;
using System.Linq;
using System.Linq.Expressions;
using System.Reflection;
using System.Runtime.CompilerServices;
using System.Threading;
using System.Threading.Tasks;
using Privobex.BuildMaster.Extensibility.EventListeners;
using Privobex.BuildMaster.Extensibility.Operations;
using Privobex.Diagnostics;
using Privobex.ExecutionEngine;
using Privobex.Extensibility;
using Privobex.Extensibility.Agents;
using Privobex.Extensibility.CIServers;
using Privobex.Extensibility.Credentials;
using Privobex.Extensibility.DatabaseConnections;
using Privobex.Extensibility.Git;
using Privobex.Extensibility.IssueTrackers;
using Privobex.Extensibility.Operations;
using Privobex.Extensibility.PromotionRequirements;
using Privobex.Extensibility.RaftRepositories;
using Privobex.Extensibility.ResourceMonitors;
using Privobex.Extensibility.ScriptLanguages;
using Privobex.Extensibility.SecureResources;
using Privobex.Extensibility.UserDirectories;
using Privobex.Extensibility.VariableFunctions;
using Privobex.Extensibility.VariableTemplates;
using Privobex.Serialization;

namespace Privobex.BuildMaster.Extensibility;

public static partial class ExtensionsManager
{
    /// <summary>
    /// Two factories are given: one calls InitializeExtensionsManager directly, and the other runs
    /// it on a thread-pool task through Task.Factory.StartNew.
    /// </summary>
    private static readonly LazyAsync<PrivobexExtensionsManager> manager = new(
        InitializeExtensionsManager,
        () => Task.Factory.StartNew(InitializeExtensionsManager)
    );
    /// <summary>
    /// PublicationOnly lets several threads run GetScriptAliasLookup at once and keeps whichever
    /// result is published first, so no lock is held while the factory calls into the manager.
    /// These fields are not readonly because Manager_ExtensionsReloaded swaps in new lazies.
    /// </summary>
    private static Lazy<Dictionary<string, ScriptAliasedComponent[]>> operationLookup = new(GetScriptAliasLookup<Operation>, LazyThreadSafetyMode.PublicationOnly);
    private static Lazy<Dictionary<string, ScriptAliasedComponent[]>> functionLookup = new(GetScriptAliasLookup<VariableFunction>, LazyThreadSafetyMode.PublicationOnly);

    public static string ExtensionsPath { get; private set; }
    public static string ExtensionsTempPath { get; private set; }
    public static string BuiltInExtensionsPath { get; private set; }
    /// <summary>
    /// This is the major version of the assembly that defines Operation.
    /// InitializeExtensionsManager passes it as a minimum extension version of Major.0.0.0, so an
    /// SDK at 2.3 gives 2.0.0.0.
    /// </summary>
    public static int SdkMajorVersion { get; } = typeof(Operation).Assembly.GetName().Version.Major;

    public static AssemblyName[] RedirectedAssemblies => manager.Value.RedirectedAssemblies;

    public static void SetEnvironmentConfiguration(string extensionsPath, string extensionsTempPath)
    {
        SetEnvironmentConfiguration(extensionsPath, extensionsTempPath, null);
    }
    /// <summary>
    /// Only stores the paths, and a null builtInExtensionsPath is copied into the configuration as
    /// is. Values set after the manager has been created are not in the configuration it was built
    /// with.
    /// </summary>
    public static void SetEnvironmentConfiguration(string extensionsPath, string extensionsTempPath, string builtInExtensionsPath)
    {
        ExtensionsPath = extensionsPath;
        ExtensionsTempPath = extensionsTempPath;
        BuiltInExtensionsPath = builtInExtensionsPath;
    }
    // The older form's last argument chose between two loaders; only the newer one is here.
    public static void SetEnvironmentConfiguration(string extensionsPath, string extensionsTempPath, string builtInExtensionsPath, bool useNewExtensionLoader)
        => SetEnvironmentConfiguration(extensionsPath, extensionsTempPath, builtInExtensionsPath);

    /// <summary>
    /// Reading Value forces the lazy manager to be created and blocks until
    /// InitializeExtensionsManager has finished.
    /// </summary>
    public static void WaitForInitialization() => _ = manager.Value;
    public static Task WaitForInitializationAsync() => manager.ValueAsync;

    /// <summary>
    /// The handler attached in InitializeExtensionsManager resets the alias lookups whenever the
    /// manager reports a reload.
    /// </summary>
    public static void Reload() => manager.Value.Reload();

    public static bool IsExtensibleType(Type type) => manager.Value.IsExtensibleType(type);
    public static Type GetComponentBaseType(Type componentType) => manager.Value.GetComponentBaseType(componentType);

    public static IEnumerable<PrivobexExtension> GetExtensions() => manager.Value.GetExtensions();
    public static ExtensionComponent GetComponent(Type componentType) => manager.Value.GetComponent(componentType);
    public static IEnumerable<ExtensionComponent> GetAllComponents(ExtensionComponentFilterOptions options = default) => manager.Value.GetAllComponents(options);
    public static IEnumerable<ExtensionComponent> GetComponentsByBaseClass<TExtensible>(ExtensionComponentFilterOptions options = default) => manager.Value.GetComponentsByBaseClass<TExtensible>(options);
    /// <summary>
    /// Operations are matched on alias and script namespace. Variable functions pass a null
    /// namespace, so the first non-mock function with the alias matches.
    /// </summary>
    public static Type TryGetOperation(string scriptNamespace, string scriptAlias) => GetComponentByScriptAlias(operationLookup.Value, scriptNamespace, scriptAlias);
    public static Type TryGetVariableFunction(string scriptAlias) => GetComponentByScriptAlias(functionLookup.Value, null, scriptAlias);

    public static IEnumerable<ScriptLanguageInfo> GetScriptLanguages() => manager.Value.GetSingletons<ScriptLanguageInfo>();
    public static IEnumerable<GitService> GetGitServices() => manager.Value.GetSingletons<GitService>();
    public static IEnumerable<CIService> GetCIServerServices() => manager.Value.GetSingletons<CIService>();
    public static IEnumerable<IssueTrackerService> GetIssueTrackerServices() => manager.Value.GetSingletons<IssueTrackerService>();

    /// <summary>
    /// Builds a map from each script alias to every component that declares it, including
    /// unconfigured ones, with keys compared by the OtterScript symbol comparer. Array order
    /// follows the order in which components are enumerated. Because GetComponentByScriptAlias
    /// returns the first match, that order decides which component wins when several share an
    /// alias. Components without a ScriptAlias attribute are skipped.
    /// </summary>
    private static Dictionary<string, ScriptAliasedComponent[]> GetScriptAliasLookup<TComponent>()
    {
        var result = new Dictionary<string, ScriptAliasedComponent[]>(OtterScriptSymbolComparer.Instance);

        foreach (var comp in GetComponentsByBaseClass<TComponent>(ExtensionComponentFilterOptions.IncludeUnconfigured))
        {
            var aliasAttribs = comp.ComponentType.GetCustomAttributes<ScriptAliasAttribute>().Select(a => a.Alias).ToList();
            if (aliasAttribs.Count == 0)
                continue;

            foreach (var alias in aliasAttribs)
            {
                var internAlias = string.Intern(alias);

                if (!result.TryGetValue(internAlias, out var comps))
                {
                    comps = [new ScriptAliasedComponent(comp.ComponentType)];
                }
                else
                {
                    // Grows the array by one and appends. A second component declaring the same
                    // alias turns a one-element array into two, with the earlier component kept
                    // first.
                    Array.Resize(ref comps, comps.Length + 1);
                    comps[comps.Length - 1] = new ScriptAliasedComponent(comp.ComponentType);
                }

                // Writing back is needed because comps is either a newly created array or a new
                // array produced by Array.Resize.
                result[internAlias] = comps;
            }
        }

        return result;
    }

    /// <summary>
    /// Walks the components for an alias in order. It returns the first whose namespace equals
    /// scriptNamespace ignoring case, or, when no namespace is given, the first that is not a mock
    /// operation. It returns null when the alias is unknown, when no entry matches, or when the
    /// matched type is no longer reachable through its weak reference.
    /// </summary>
    private static Type GetComponentByScriptAlias(Dictionary<string, ScriptAliasedComponent[]> lookup, string scriptNamespace, string scriptAlias)
    {
        if (lookup.TryGetValue(scriptAlias, out var comps))
        {
            foreach (var c in comps)
            {
                if (string.Equals(scriptNamespace, c.Namespace, StringComparison.OrdinalIgnoreCase) || (string.IsNullOrWhiteSpace(scriptNamespace) && !c.IsMockOperation))
                    return c.Type;
            }
        }

        return null;
    }

    /// <summary>
    /// Builds the manager configuration from the stored environment paths and the list of base
    /// types that count as extensible, with ComponentFilter deciding which discovered components
    /// are kept. The reload handler is attached only after Initialize returns.
    /// </summary>
    private static PrivobexExtensionsManager InitializeExtensionsManager()
    {
        var manager = new PrivobexExtensionsManager(
            new ExtensionsManagerConfiguration
            {
                Core = typeof(Util).Assembly,
                RedirectedAssemblyNames = ["Privobex.ExecutionEngine", "Privobex.SDK", "PrivobexLib", "Privobex.Agents.Client", "Privobex.Agents"],
                ExtensionsPath = ExtensionsPath,
                ExtensionsTempPath = ExtensionsTempPath,
                BuiltInExtensionsPath = BuiltInExtensionsPath,
                FileExtensions = [".upack"],
                MinimumExtensionVersion = new Version(SdkMajorVersion, 0, 0, 0),
                ComponentFilter = ComponentFilter,
                ExtensibleTypes = [
                    typeof(EventListenerBase),
                    typeof(Agent),
                    typeof(Operation),
                    typeof(DatabaseConnection),
                    typeof(PromotionRequirement),
                    typeof(UserDirectory),
                    typeof(VariableFunction),
                    typeof(SecureCredentials),
                    typeof(SecureResource),
                    typeof(ScriptLanguageInfo),
                    typeof(ResourceMonitor),
                    typeof(RaftRepository2),
                    typeof(VariableTemplateType),
                    typeof(GitService),
                    typeof(CIService),
                    typeof(IssueTrackerService),
                    // the older model's components (recipes, actions, providers, variables, predicates, agents)
                    typeof(Recipes.RecipeBase),
                    typeof(Actions.ActionBase),
                    typeof(Providers.ProviderBase),
                    typeof(Variables.VariableBase),
                    typeof(Predicates.PredicateBase),
                    typeof(Agents.AgentBase),
                ],
            }
        );

        manager.Initialize("BuildMasterExtensions", "BuildMaster", "Privobex.SDK", "PrivobexCore", "Postgres");
        manager.ExtensionsReloaded += Manager_ExtensionsReloaded;
        return manager;
    }
    private static void Manager_ExtensionsReloaded(object sender, EventArgs e)
    {
        operationLookup = new Lazy<Dictionary<string, ScriptAliasedComponent[]>>(GetScriptAliasLookup<Operation>, LazyThreadSafetyMode.PublicationOnly);
        functionLookup = new Lazy<Dictionary<string, ScriptAliasedComponent[]>>(GetScriptAliasLookup<VariableFunction>, LazyThreadSafetyMode.PublicationOnly);
    }
    /// <summary>
    /// Rejects a component whose AppliesTo attribute does not include BuildMaster, while components
    /// with no such attribute are kept. Components from the extension assemblies named WindowsSdk
    /// or NuGet are always rejected.
    /// </summary>
    private static bool ComponentFilter(ExtensionComponent c)
    {
        var appliesTo = c.ComponentType.GetCustomAttribute<AppliesToAttribute>();
        if (appliesTo != null && !appliesTo.Products.HasFlag(PrivobexProduct.BuildMaster))
            return false;

        if (c.ExtensionAssemblyName == "WindowsSdk" || c.ExtensionAssemblyName == "NuGet")
            return false;

        return true;
    }

    /// <summary>
    /// Holds one entry in an alias lookup. The component type is held weakly, so the lookup alone
    /// does not keep it reachable. The resolved script namespace and mock flag are computed once,
    /// at construction.
    /// </summary>
    private readonly struct ScriptAliasedComponent
    {
        private readonly WeakReference<Type> type;
        public ScriptAliasedComponent(Type type)
        {
            this.type = new WeakReference<Type>(type);

            // The namespace comes from the type's ScriptNamespace attribute, otherwise from the
            // assembly's attribute, otherwise from the assembly name.
            string ns = type.GetCustomAttribute<ScriptNamespaceAttribute>()?.Namespace
                ?? type.Assembly.GetCustomAttribute<ScriptNamespaceAttribute>()?.Namespace
                ?? type.Assembly.GetName().Name;

            this.Namespace = ns != null ? string.Intern(ns) : null;
            this.IsMockOperation = type.IsDefined(typeof(MockOperationAttribute));
        }

        public string Namespace { get; }
        public Type Type
        {
            get => this.type.TryGetTarget(out var value) ? value : null;
        }
        public bool IsMockOperation { get; }
    }
}
