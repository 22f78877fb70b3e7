using System.Text;
using Privobex.Extensibility.RaftRepositories;
using Xunit;

#pragma warning disable CS0612 // the older raft API is obsolete

namespace Privobex.BuildMaster.Data.Tests;

/// <summary>
/// An application's raft read through the older raft API (the program's read-only RaftRepositoryShim
/// over the database raft).
/// </summary>
public sealed class RaftShimTests
{
    [Fact]
    public async Task ShimReadsTheRaftItemAndRefusesToWrite()
    {
        var appId = DB.Applications_CreateApplication("raft-" + Guid.NewGuid().ToString("N").Substring(0, 10))!.Value;
        var raft = await Factory.CreateApplicationRaftAsync(appId);
        await raft.WriteRaftItemAsync(RaftItemType.Script, "hello.ps1", "Write-Host hello");

        using var shim = (RaftRepository)typeof(Factory).Assembly.GetType("Privobex.BuildMaster.Rafts.RaftRepositoryShim", true)
            .GetMethod("Wrap")!.Invoke(null, [raft])!;

        var item = await shim.GetRaftItemAsync(RaftItemType.Script, "hello.ps1", null);
        Assert.Equal("hello.ps1", item.ItemName);
        Assert.Contains(await shim.GetRaftItemsAsync(RaftItemType.Script), i => i.ItemName == "hello.ps1");
        using (var reader = new StreamReader(await shim.OpenRaftItemAsync(RaftItemType.Script, "hello.ps1", FileMode.Open, FileAccess.Read, null), Encoding.UTF8))
            Assert.Equal("Write-Host hello", reader.ReadToEnd());
        Assert.True(shim.IsReadOnly);
        await Assert.ThrowsAsync<NotSupportedException>(() => shim.OpenRaftItemAsync(RaftItemType.Script, "hello.ps1", FileMode.Open, FileAccess.ReadWrite, null));
    }
}
