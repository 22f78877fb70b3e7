using System.IO.Compression;
using System.Security.Cryptography;

namespace Privobex.Agents;

/// <summary>
/// The files of an agent build, read from a zip package; <see cref="ContentDigest"/> (SHA-1 of the
/// package, hex) names the build, so identical packages are recognized.
/// </summary>
public sealed class AgentUpdatePackage : IDisposable
{
    private readonly ZipArchive zip;

    public AgentUpdatePackage(string packageFileName)
        : this(File.OpenRead(packageFileName))
    {
    }
    public AgentUpdatePackage(Stream packageStream)
    {
        if (packageStream == null)
            throw new ArgumentNullException(nameof(packageStream));

        using (var sha1 = SHA1.Create())
            this.ContentDigest = string.Concat(sha1.ComputeHash(packageStream).Select(b => b.ToString("x2")));
        packageStream.Position = 0;

        this.zip = new ZipArchive(packageStream, ZipArchiveMode.Read, false);
        this.Files = this.zip.Entries
            .Where(e => !e.FullName.EndsWith("/"))
            .Select(e => new PackageFile(e))
            .ToList();
    }

    public string ContentDigest { get; }
    public IReadOnlyList<PackageFile> Files { get; }

    public void Dispose() => this.zip.Dispose();

    public sealed class PackageFile
    {
        private readonly ZipArchiveEntry entry;

        internal PackageFile(ZipArchiveEntry entry)
        {
            this.entry = entry;
        }

        /// <summary>Path of the file inside the package, with '/' separators.</summary>
        public string Name => this.entry.FullName;
        public DateTime LastWriteTimeUtc => this.entry.LastWriteTime.UtcDateTime;
        public Stream OpenRead() => this.entry.Open();
    }
}
