using LilGit;

if (args.Length != 2)
{
    Console.Error.WriteLine("usage: LilGitClone <repository URL> <new bare folder>");
    return 2;
}

var path = Path.GetFullPath(args[1]);
GitFetchStatistics stats;
try
{
    stats = await GitRepository.CloneAsync(new GitCloneOptions(
        new GitRemoteConnectionInfo(args[0]),
        path,
        ReportServerMessage: message => Console.Error.Write(message)));
}
catch (GitRemoteException ex)
{
    Console.Error.WriteLine($"The remote answered HTTP {ex.StatusCode}. {ex.Message.Trim()}");
    return 1;
}
catch (Exception ex) when (ex is HttpRequestException or InvalidDataException or EndOfStreamException or ArgumentException)
{
    // The host could not be reached, what it answered is not a git repository, or the folder is not empty.
    Console.Error.WriteLine(ex.GetBaseException().Message.Trim());
    return 1;
}

Console.WriteLine($"Cloned {stats.ObjectsReceived} objects ({stats.DataReceived} bytes) into {path} in {stats.ElapsedTime.TotalSeconds:0.00}s");

using var repository = new GitRepository(path);
foreach (var (name, id) in repository.Heads.OrderBy(h => h.Key, StringComparer.Ordinal))
{
    var commit = repository.GetObject<GitCommit>(id);
    Console.WriteLine($"head {name} {id.ToString("7")} {commit.Message.Split('\n')[0]}");
}

foreach (var (name, id) in repository.Tags.OrderBy(t => t.Key, StringComparer.Ordinal))
{
    var target = repository.Peel(id);
    Console.WriteLine($"tag  {name} {id.ToString("7")} -> {target.Type.ToString().ToLowerInvariant()} {target.Id.ToString("7")}");
}

return 0;
