using System.IO.Compression;
using System.Text.Json;
using Xunit;

namespace Privobex.BuildMaster.Data.Tests;

/// <summary>The database export the administration pages offer, written from the database tests/run sets up.</summary>
public sealed class DatabaseExportTests
{
    [Fact]
    public async Task ExportHoldsHeaderChecksumAndTheRowsOfEachTable()
    {
        var name = "export-" + Guid.NewGuid().ToString("N").Substring(0, 10);
        DB.Applications_CreateApplication(name);
        using var output = new MemoryStream();

        await DatabaseExporter.ExportDatabaseAsync(output, CancellationToken.None);

        var bytes = output.ToArray();
        Assert.Equal(DatabaseImporter.Header, new Guid(bytes.Take(16).ToArray()));
        using (var sha = System.Security.Cryptography.SHA256.Create())
            Assert.Equal(sha.ComputeHash(bytes, 48, bytes.Length - 48), bytes.Skip(16).Take(32).ToArray());

        using var brotli = new BrotliSharpLib.BrotliStream(new MemoryStream(bytes, 48, bytes.Length - 48), CompressionMode.Decompress);
        var text = new MemoryStream();
        var buffer = new byte[81920];
        for (int n; (n = brotli.Read(buffer, 0, buffer.Length)) > 0;)
            text.Write(buffer, 0, n);
        using var json = JsonDocument.Parse(text.ToArray());
        Assert.Equal("postgresql", json.RootElement.GetProperty("info").GetProperty("database").GetString());
        var applications = json.RootElement.GetProperty("tables").GetProperty("Applications").GetRawText();
        Assert.Contains(name, applications);
    }
}
