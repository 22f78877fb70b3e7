/*
 * Declares the option and result records for a fetch. The options carry the remote connection,
 * optional index-progress and server-message callbacks, and a loose-item limit that defaults to
 * 20.
 */
using System.Buffers;
using System.Buffers.Binary;
using System.Net.Http;
using System.Net.Http.Json;
using System.Reflection.Metadata.Ecma335;
using System.Security.Cryptography;
using System.Text.Encodings.Web;
using System.Text.Json;
using System.Text.Json.Serialization;
using System.Text.Json.Serialization.Metadata;
using static LilGit.GitSnapshotWriter;

namespace LilGit;

public sealed record GitFetchOptions(
    GitRemoteConnectionInfo ConnectionInfo,
    IndexProgress? ReportIndexProgress = default,
    Action<string>? ReportServerMessage = default,
    int MaxLooseItemCount = 20)
    : IFetchOrCloneOptions;
/// <summary>
/// Received byte count, object count, elapsed time, cache hits and object lookups; the object and
/// lookup counters are unsigned 32-bit values.
/// </summary>
public sealed record GitFetchStatistics(
    long DataReceived,
    uint ObjectsReceived,
    TimeSpan ElapsedTime,
    uint CacheHits,
    uint ObjectLookups);
