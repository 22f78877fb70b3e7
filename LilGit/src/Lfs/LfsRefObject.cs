namespace LilGit.Lfs;

/// <summary>
/// The "ref" member of an LFS batch request: the ref the objects are requested for, e.g.
/// { "name": "refs/heads/main" }.
/// </summary>
internal sealed record LfsRefObject(string Name);
