using System.IO.Compression;
using Privobex.Agents.Commands;
using Privobex.IO;

namespace Privobex.Agents;

public sealed partial class MetaAgentClient
{
    /// <summary>
    /// Writes the package's files as the assemblies section of an <see cref="UpdateAgentCommand"/>,
    /// each gzip-compressed, into a stream kept in the cache.
    /// </summary>
    private static Stream BuildAssemblyDataStream(AgentUpdatePackage package)
    {
        var files = new List<UpdateAgentCommand.UpdateFile>();
        try
        {
            foreach (var file in package.Files)
            {
                var compressed = new TemporaryStream();
                using (var source = file.OpenRead())
                using (var gzip = new GZipStream(compressed, CompressionMode.Compress, true))
                    source.CopyTo(gzip);

                compressed.Position = 0;
                files.Add(new(file.Name, file.LastWriteTimeUtc, compressed));
            }

            var result = new TemporaryStream();
            UpdateAgentCommand.WriteFiles(result, files);
            result.Position = 0;
            return result;
        }
        finally
        {
            foreach (var file in files)
                file.Stream.Dispose();
        }
    }
}
