/*
 * Lists the packages in the current build, each as a map of name, version and package source. The
 * list can be filtered to one source. The build id comes from the BuildMaster context, which must
 * be present. The rows are filtered and then each is converted into a map whose keys ignore case.
 */
using System.Collections;
using System.ComponentModel;
using Privobex.BuildMaster;
using Privobex.BuildMaster.Data;
using Privobex.ExecutionEngine;
using Privobex.Extensibility;
using Privobex.Extensibility.VariableFunctions;

namespace Privobex.BuildMaster.Extensibility.VariableFunctions.Packages;

[ScriptAlias("PackagesInBuild")]
[Description("Gets a list of packages in the current build. Each returned element is a map: %(Name: SomeName, Version: 1.2.3, PackageSource: SourceName)")]
[Privobex.Documentation.Tag("packages")]
[Privobex.Documentation.Tag("builds")]
public sealed class PackagesInBuildVariableFunction : VectorVariableFunction
{
    [VariableFunctionParameter(0, Optional = true)]
    [ScriptAlias("packageSource")]
    [Description("Optional name of the package source to filter by.")]
    public string PackageSource { get; set; }

    protected override IEnumerable EvaluateVector(IVariableFunctionContext context)
    {
        var stdContext = context as IBuildMasterContext;
        if (stdContext?.BuildId == null)
            throw new NotSupportedException("This function can only be used in a context where where a build is available.");

        // An empty or missing source matches every package. Otherwise source names are compared
        // ignoring case, so nuget matches NuGet.
        var packages = DB.Packages_GetPackages(stdContext.BuildId)
            .Where(p => string.IsNullOrEmpty(this.PackageSource) || string.Equals(this.PackageSource, p.PackageSource_Name, StringComparison.OrdinalIgnoreCase));

        // The map uses a case-insensitive comparer, so a script can read Name or name.
        static RuntimeValue getValue(BuildMaster.Data.Tables.Packages_Extended package) => new(new Dictionary<string, RuntimeValue>(StringComparer.OrdinalIgnoreCase)
        {
            ["Name"] = package.Package_Name,
            ["Version"] = package.Version_Text,
            ["PackageSource"] = package.PackageSource_Name
        });

        // ToList runs the query and the filter once, here, rather than each time the result is
        // enumerated.
        return packages.Select(getValue).ToList();
    }
}
