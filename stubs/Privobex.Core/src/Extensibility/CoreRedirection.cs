// Replacement for the maker's Privobex.Core library: only the members this product calls.
using System.Reflection;

namespace Privobex.Extensibility;

/// <summary>Makes references from extensions to shared assemblies bind to the product's copies, whatever their version.</summary>
public static class CoreRedirection
{
    private static readonly object sync = new();
    private static AssemblyName[] redirected = [];
    private static bool hooked;

    public static void EnableAssemblyBinding(params AssemblyName[] assemblies)
    {
        lock (sync)
        {
            redirected = redirected.Concat(assemblies ?? []).GroupBy(a => a.Name, StringComparer.OrdinalIgnoreCase).Select(g => g.First()).ToArray();
            if (!hooked)
            {
                AppDomain.CurrentDomain.AssemblyResolve += Resolve;
                hooked = true;
            }
        }
    }

    private static Assembly Resolve(object sender, ResolveEventArgs args)
    {
        var name = new AssemblyName(args.Name).Name;
        if (!Volatile.Read(ref redirected).Any(a => string.Equals(a.Name, name, StringComparison.OrdinalIgnoreCase)))
            return null;
        return AppDomain.CurrentDomain.GetAssemblies().FirstOrDefault(a => string.Equals(a.GetName().Name, name, StringComparison.OrdinalIgnoreCase));
    }
}
