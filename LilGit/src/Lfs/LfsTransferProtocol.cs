/*
 * Data shapes for Git LFS batch exchanges: a generic payload wraps an object array with optional
 * operation, transfer and hash settings, and each response object carries download actions or an
 * error.
 */
using System.Text.Json.Serialization;

namespace LilGit.Lfs;

internal sealed record LfsError(int Code, string Message);

internal sealed class LfsDownloadAction
{
    public required string Href { get; init; }
    public Dictionary<string, string>? Header { get; init; }
}

internal readonly record struct LfsBatchResponseActions(LfsDownloadAction? Download);

internal sealed class LfsBatchResponseObject
{
    public required string Oid { get; init; }
    public required long Size { get; init; }
    public bool Authenticated { get; init; }
    /// <summary>
    /// Actions is a struct, so it is never null; with no action, Download is null.
    /// </summary>
    public LfsBatchResponseActions Actions { get; init; }
    public LfsError? Error { get; init; }
}

internal sealed class LfsBatchPayload<TObject>
{
    public string? Operation { get; init; }
    public string[]? Transfers { get; init; }
    public LfsRefObject? Ref { get; init; }
    public required TObject[] Objects { get; init; }
    public string? HashAlgo { get; init; }
}
