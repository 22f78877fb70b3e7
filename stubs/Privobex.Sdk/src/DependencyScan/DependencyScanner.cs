// Replacement for the maker's SDK library: only the members this product calls.
using System.IO;
using System.Text.Json;
using System.Text.RegularExpressions;
using System.Threading;
using System.Xml.Linq;

namespace Privobex.DependencyScan;

/// <summary>Reads the package dependencies declared by a project (NuGet, npm, PyPI or Conda).</summary>
public abstract class DependencyScanner
{
    private protected DependencyScanner(CreateDependencyScannerArgs args, DependencyScannerType type)
    {
        this.Args = args;
        this.Type = type;
    }

    public DependencyScannerType Type { get; }
    protected CreateDependencyScannerArgs Args { get; }
    protected ISourceFileSystem FileSystem => this.Args.FileSystem;

    /// <summary>The project files found at the path, each with its dependencies.</summary>
    public abstract Task<IReadOnlyList<ScannedProject>> ResolveDependenciesAsync(CancellationToken cancellationToken = default);

    /// <summary>A scanner for the type; with <see cref="DependencyScannerType.Default"/>, the type is chosen from the project file's name.</summary>
    public static Task<DependencyScanner> GetScannerAsync(CreateDependencyScannerArgs args, DependencyScannerType type, CancellationToken cancellationToken = default)
    {
        if (args == null)
            throw new ArgumentNullException(nameof(args));
        if (type == DependencyScannerType.Default)
            type = GuessType(args.ProjectFilePath);
        DependencyScanner scanner = type switch
        {
            DependencyScannerType.NuGet => new NuGetScanner(args),
            DependencyScannerType.Npm => new NpmScanner(args),
            DependencyScannerType.PyPI => new PyPIScanner(args, DependencyScannerType.PyPI),
            DependencyScannerType.Conda => new PyPIScanner(args, DependencyScannerType.Conda),
            _ => throw new ArgumentOutOfRangeException(nameof(type))
        };
        return Task.FromResult(scanner);
    }

    private static DependencyScannerType GuessType(string path)
    {
        var name = Path.GetFileName(path ?? string.Empty).ToLowerInvariant();
        if (name.EndsWith(".csproj") || name.EndsWith(".vbproj") || name.EndsWith(".fsproj") || name.EndsWith(".sln") || name == "packages.config")
            return DependencyScannerType.NuGet;
        if (name == "package.json" || name == "package-lock.json")
            return DependencyScannerType.Npm;
        if (name.EndsWith(".txt"))
            return DependencyScannerType.PyPI;
        throw new NotSupportedException("The project type of \"" + path + "\" could not be determined; specify the scanner type.");
    }

    protected async Task<string> ReadAllTextAsync(string path, CancellationToken cancellationToken)
    {
        using var stream = await this.FileSystem.OpenReadAsync(path, cancellationToken).ConfigureAwait(false);
        using var reader = new StreamReader(stream);
        return await reader.ReadToEndAsync().ConfigureAwait(false);
    }

    /// <summary>The project files: the path itself, or those under it matching <paramref name="filter"/>.</summary>
    protected async Task<List<string>> FindProjectFilesAsync(string filter, CancellationToken cancellationToken)
    {
        var path = this.Args.ProjectFilePath;
        if (!this.FileSystem.IsDirectoryAsync(path))
            return [path];
        var files = new List<string>();
        await foreach (var file in this.FileSystem.FindFilesAsync(path, filter, true, cancellationToken).ConfigureAwait(false))
            files.Add(file.FullName);
        return files;
    }

    private sealed class NuGetScanner(CreateDependencyScannerArgs args) : DependencyScanner(args, DependencyScannerType.NuGet)
    {
        public override async Task<IReadOnlyList<ScannedProject>> ResolveDependenciesAsync(CancellationToken cancellationToken = default)
        {
            var projects = new List<ScannedProject>();
            foreach (var file in await this.FindProjectFilesAsync("*.csproj", cancellationToken).ConfigureAwait(false))
            {
                var dir = this.FileSystem.GetDirectoryName(file);
                var packages = new List<DependencyPackage>();
                var config = this.FileSystem.GetFileName(file).Equals("packages.config", StringComparison.OrdinalIgnoreCase) ? file : this.FileSystem.Combine(dir, "packages.config");
                if (await this.FileSystem.FileExistsAsync(config, cancellationToken).ConfigureAwait(false))
                {
                    var doc = XDocument.Parse(await this.ReadAllTextAsync(config, cancellationToken).ConfigureAwait(false));
                    packages.AddRange(doc.Descendants("package").Select(p => new DependencyPackage(null, (string)p.Attribute("id"), (string)p.Attribute("version"), "nuget")));
                }
                if (!file.Equals(config, StringComparison.OrdinalIgnoreCase))
                {
                    var doc = XDocument.Parse(await this.ReadAllTextAsync(file, cancellationToken).ConfigureAwait(false));
                    packages.AddRange(doc.Descendants().Where(e => e.Name.LocalName == "PackageReference")
                        .Select(e => new DependencyPackage(null, (string)e.Attribute("Include"), (string)e.Attribute("Version") ?? e.Elements().FirstOrDefault(v => v.Name.LocalName == "Version")?.Value, "nuget"))
                        .Where(p => !string.IsNullOrEmpty(p.Name)));
                }
                projects.Add(new ScannedProject(this.FileSystem.GetFileNameWithoutExtension(file), packages));
            }
            return projects;
        }
    }

    private sealed class NpmScanner(CreateDependencyScannerArgs args) : DependencyScanner(args, DependencyScannerType.Npm)
    {
        public override async Task<IReadOnlyList<ScannedProject>> ResolveDependenciesAsync(CancellationToken cancellationToken = default)
        {
            var projects = new List<ScannedProject>();
            foreach (var file in await this.FindProjectFilesAsync("package-lock.json", cancellationToken).ConfigureAwait(false))
            {
                if (this.Args.DoNotScanNodeModules && file.Replace('\\', '/').Contains("/node_modules/"))
                    continue;
                var lockFile = this.FileSystem.GetFileName(file).Equals("package.json", StringComparison.OrdinalIgnoreCase)
                    ? this.FileSystem.Combine(this.FileSystem.GetDirectoryName(file), "package-lock.json")
                    : file;
                using var doc = JsonDocument.Parse(await this.ReadAllTextAsync(lockFile, cancellationToken).ConfigureAwait(false));
                var root = doc.RootElement;
                var packages = new List<DependencyPackage>();
                if (root.TryGetProperty("packages", out var list))
                {
                    foreach (var p in list.EnumerateObject().Where(p => p.Name.Length > 0))
                    {
                        var name = p.Name.Substring(p.Name.LastIndexOf("node_modules/", StringComparison.Ordinal) + "node_modules/".Length);
                        packages.Add(ToPackage(name, p.Value.TryGetProperty("version", out var v) ? v.GetString() : null));
                    }
                }
                else if (root.TryGetProperty("dependencies", out var deps))
                {
                    foreach (var p in deps.EnumerateObject())
                        packages.Add(ToPackage(p.Name, p.Value.TryGetProperty("version", out var v) ? v.GetString() : null));
                }
                var projectName = root.TryGetProperty("name", out var n) ? n.GetString() : this.FileSystem.GetFileName(this.FileSystem.GetDirectoryName(lockFile));
                projects.Add(new ScannedProject(projectName, packages));
            }
            return projects;
        }

        private static DependencyPackage ToPackage(string name, string version)
        {
            int slash = name.StartsWith("@") ? name.IndexOf('/') : -1;
            return slash > 0 ? new DependencyPackage(name.Substring(0, slash), name.Substring(slash + 1), version, "npm") : new DependencyPackage(null, name, version, "npm");
        }
    }

    private sealed class PyPIScanner(CreateDependencyScannerArgs args, DependencyScannerType type) : DependencyScanner(args, type)
    {
        private static readonly Regex Requirement = new(@"^\s*(?<name>[A-Za-z0-9_.\-]+)\s*(\[[^\]]*\])?\s*(==|===)\s*(?<version>[^\s;#]+)", RegexOptions.Compiled);
        private static readonly Regex CondaExplicit = new(@"/(?<name>[^/]+)-(?<version>[^-/]+)-[^-/]+\.(tar\.bz2|conda)$", RegexOptions.Compiled);
        private static readonly Regex CondaExport = new(@"^(?<name>[^=#\s]+)=(?<version>[^=\s]+)(=\S+)?$", RegexOptions.Compiled);

        public override async Task<IReadOnlyList<ScannedProject>> ResolveDependenciesAsync(CancellationToken cancellationToken = default)
        {
            var projects = new List<ScannedProject>();
            foreach (var file in await this.FindProjectFilesAsync("requirements.txt", cancellationToken).ConfigureAwait(false))
            {
                var packages = new List<DependencyPackage>();
                foreach (var line in (await this.ReadAllTextAsync(file, cancellationToken).ConfigureAwait(false)).Split('\n').Select(l => l.Trim()))
                {
                    if (line.Length == 0 || line.StartsWith("#") || line.StartsWith("@"))
                        continue;
                    Match m;
                    if (this.Type == DependencyScannerType.Conda && ((m = CondaExplicit.Match(line)).Success || (m = CondaExport.Match(line)).Success))
                        packages.Add(new DependencyPackage(null, m.Groups["name"].Value, m.Groups["version"].Value, "conda"));
                    else if ((m = Requirement.Match(line)).Success)
                        packages.Add(new DependencyPackage(null, m.Groups["name"].Value, m.Groups["version"].Value, "pypi"));
                }
                projects.Add(new ScannedProject(this.FileSystem.GetFileName(this.FileSystem.GetDirectoryName(file)), packages));
            }
            return projects;
        }
    }
}
