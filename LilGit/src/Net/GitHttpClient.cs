/*
 * Speaks Git's smart HTTP protocol to one remote, listing refs, downloading packs, pushing a pack
 * and asking the LFS batch endpoint for download links. The first call that needs the server
 * probes it with a ref advertisement request and caches whether it speaks protocol version 0 or 2,
 * together with the version 0 capabilities. Fetch and push then build pkt-line request bodies with
 * BuildPkt and parse pkt-line replies with ReadPktLinesAsync. A fetch returns its pack stream at
 * once, while a background task fills it from the side-band data.
 */
using System.Buffers;
using System.Collections.Frozen;
using System.Net;
using System.Net.Http.Json;
using System.Text;
using LilGit.Lfs;

namespace LilGit.Net;

internal sealed class GitHttpClient
{
    private readonly HttpClient http;
    /// <summary>
    /// Null until the first probe; afterwards 0 or 2, and it selects the request format used by
    /// FetchAsync and GetRefsAsync.
    /// </summary>
    private int? serverProtocolVersion;
    /// <summary>
    /// Filled only when the probe finds a version 0 server; FetchV0Lines negotiates from it.
    /// </summary>
    private readonly HashSet<string> serverCaps = [];

    public GitHttpClient(GitRemoteConnectionInfo connectionInfo)
    {
        ArgumentNullException.ThrowIfNull(connectionInfo);

        var url = connectionInfo.Url;
        // Relative request paths resolve against BaseAddress, and without a trailing slash the
        // last path segment would be replaced, so a base ending in "/repo.git" would lose
        // "repo.git".
        if (!url.EndsWith('/'))
        {
            url += "/";
        }

        http = connectionInfo.HttpClientFactory?.Invoke() ?? new();
        http.BaseAddress = new(url);
        // Credentials are attached only when a password is present, as a default header so every
        // later request carries them.
        if (!string.IsNullOrEmpty(connectionInfo.Password))
        {
            if (connectionInfo.UseBearerAuthentication)
            {
                http.DefaultRequestHeaders.Authorization = new("Bearer", connectionInfo.Password);
            }
            else
            {
                // Basic credentials are the base64 of the UTF-8 bytes of "user:password", encoded
                // without a byte order mark.
                http.DefaultRequestHeaders.Authorization = new(
                    "Basic",
                    Convert.ToBase64String(new UTF8Encoding(encoderShouldEmitUTF8Identifier: false)
                        .GetBytes(connectionInfo.UserName + ":" + connectionInfo.Password)));
            }
        }
    }

    /// <summary>
    /// Byte prefixes matched by TryReadRefLine, TryReadV0Line and the "version 2" check in
    /// GetRefsV0Async.
    /// </summary>
    private static ReadOnlySpan<byte> RefsPrefix => "refs/"u8;
    private static ReadOnlySpan<byte> HeadPrefix => "HEAD symref-target:"u8;
    private static ReadOnlySpan<byte> PeeledPrefex => "peeled:"u8;
    private static ReadOnlySpan<byte> Version2 => "version 2"u8;

    public async Task<RemoteRefList> GetRefsAsync(CancellationToken cancellationToken = default)
    {
        // On a version 0 server the probe already returns the refs; on version 2 it returns null
        // and an ls-refs command is sent instead.
        var (_, v0Refs) = await GetHttpClientAndRefsAsync(cancellationToken);
        if (v0Refs is not null)
        {
            // Version 0 advertisements drop "^{}" lines, so no peeled ids are available here.
            return new(v0Refs.Head, v0Refs.Refs, FrozenDictionary<GitSha1ObjectId, GitSha1ObjectId>.Empty);
        }

        return await GetRefsV2Async(http, cancellationToken);
    }

    public async Task<Stream> FetchAsync(
        IEnumerable<GitSha1ObjectId> want,
        IEnumerable<GitSha1ObjectId> have = null,
        Action<string> statusMessage = null,
        string fileName = null,
        CancellationToken cancellationToken = default)
    {
        ArgumentNullException.ThrowIfNull(want);
        have ??= [];

        var http = await GetHttpClientAsync(cancellationToken);

        // The comparison is false while the version is still null, but GetHttpClientAsync has just
        // set it.
        var pkt = BuildPkt(serverProtocolVersion >= 2 ? FetchV2Lines() : FetchV0Lines());

        using var content = new ByteArrayContent(pkt);
        content.Headers.ContentType = new("application/x-git-upload-pack-request");
        using var request = new HttpRequestMessage(HttpMethod.Post, "git-upload-pack");
        request.Headers.Accept.ParseAdd("application/x-git-upload-pack-result");
        request.Content = content;

        // Only headers are awaited so the body can be streamed; the response is disposed by the
        // background task below, not here.
        var response = await http.SendAsync(request, HttpCompletionOption.ResponseHeadersRead, cancellationToken);
        await GitRemoteException.ThrowIfNotSuccessAsync(response, cancellationToken);

        var responseStream = await response.Content.ReadAsStreamAsync(cancellationToken);
        // Without a file name the pack goes to a temporary file that is deleted when the returned
        // stream is closed.
        var packStream = DownloadingStream.Create(
            fileName ?? Path.GetTempFileName(),
            fileName is null ? FileOptions.DeleteOnClose : FileOptions.None);

        // Not awaited: the caller reads the returned stream while this task is still copying into
        // it, and the task uses the caller's cancellation token.
        _ = Task.Run(
            async () =>
            {
                try
                {
                    await foreach (var line in ReadPktLinesAsync(responseStream, cancellationToken))
                    {
                        if (line.Flush || line.Line.IsEmpty)
                        {
                            continue;
                        }

                        // The first payload byte is the side-band channel; bytes on channel 1 are
                        // pack data and go to the stream without that byte.
                        if (line.Line.Span[0] is 1)
                        {
                            packStream.AddData(line.Line.Slice(1).Span);
                        }
                        else
                        {
                            // Any other channel is decoded as text, minus its channel byte, and
                            // passed to the callback.
                            statusMessage?.Invoke(Encoding.UTF8.GetString(line.Line.Slice(1).Span));
                        }
                    }
                }
                catch (Exception ex)
                {
                    // A failed or cancelled read reaches the reader of the returned stream.
                    packStream.MarkComplete(ex);
                }
                finally
                {
                    // Runs after success or failure, so the reader of the returned stream always
                    // sees the end of data.
                    packStream.MarkComplete();
                    responseStream.Dispose();
                    response.Dispose();
                }
            });

        return packStream;

        IEnumerable<string> FetchV2Lines()
        {
            // The command and object format come before the "" delimiter (0001); the
            // capability-style arguments and the wants and haves follow it.
            List<string> lines =
            [
                "command=fetch",
                "object-format=sha1",
                "",
                "thin-pack",
                "ofs-delta",
            ];

            lines.AddRange(want.Select(i => $"want {i}"));
            lines.AddRange(have.Select(i => $"have {i}"));
            lines.Add("done");
            // The null entry becomes the closing flush packet.
            lines.Add(null);

            return lines;
        }

        IEnumerable<string> FetchV0Lines()
        {
            var wantList = want.ToList();
            List<string> caps = [];

            // Adds the first name the server advertises, falling back to the alternate, and throws
            // NotSupportedException when neither is present.
            static void Need(
                HashSet<string> serverCaps,
                string name,
                List<string> caps,
                string alternate = null)
            {
                if (serverCaps.Contains(name))
                {
                    caps.Add(name);
                }
                else if (alternate is not null && serverCaps.Contains(alternate))
                {
                    caps.Add(alternate);
                }
                else
                {
                    throw new NotSupportedException(
                        alternate is null
                            ? "Remote Git server does not support required capability: " + name
                            : "Remote Git server does not support required capability: " + name + " or " + alternate);
                }
            }

            Need(serverCaps, "multi_ack_detailed", caps, "multi_ack");
            Need(serverCaps, "no-done", caps);
            Need(serverCaps, "side-band-64k", caps, "side-band");

            // Optional capabilities are requested only when advertised and never cause a failure.
            if (serverCaps.Contains("thin-pack"))
            {
                caps.Add("thin-pack");
            }

            if (serverCaps.Contains("ofs-delta"))
            {
                caps.Add("ofs-delta");
            }

            // Version 0 carries the client capabilities on the first want line only; an empty want
            // sequence makes wantList[0] throw.
            List<string> lines =
            [
                $"want {wantList[0]} {string.Join(' ', caps)}",
            ];

            lines.AddRange(wantList.Skip(1).Select(w => $"want {w}"));
            // The flush ends the want list; the haves follow, then "done" with no further flush.
            lines.Add(null);
            lines.AddRange(have.Select(h => $"have {h}"));
            lines.Add("done");

            return lines;
        }
    }

    public async Task PushAsync(string refName, GitSha1ObjectId refTarget, Stream packStream, Action<string> statusMessage = null, CancellationToken cancellationToken = default)
    {
        ArgumentNullException.ThrowIfNull(packStream);

        var http = await GetHttpClientAsync(cancellationToken);

        // The body is one command packet, a flush and then the raw pack bytes, sent as a single
        // content without buffering the pack in memory.
        using var content = new DualContent(
            BuildPkt([
                $"{default(GitSha1ObjectId)} {refTarget} {refName}\0 report-status-v2 side-band-64k object-format=sha1",
                null,
            ]),
            packStream);

        content.Headers.ContentType = new("application/x-git-receive-pack-request");
        using var request = new HttpRequestMessage(HttpMethod.Post, "git-receive-pack");
        request.Content = content;

        var response = await http.SendAsync(request, HttpCompletionOption.ResponseHeadersRead, cancellationToken);
        await GitRemoteException.ThrowIfNotSuccessAsync(response, cancellationToken);

        using var responseStream = await response.Content.ReadAsStreamAsync(cancellationToken);
        await foreach (var line in ReadPktLinesAsync(responseStream, cancellationToken))
        {
            if (line.Flush || line.Line.IsEmpty)
            {
                continue;
            }

            // Each reply packet is relayed with its first byte, the side-band channel, removed;
            // the channel itself is not inspected.
            statusMessage?.Invoke(Encoding.UTF8.GetString(line.Line.Slice(1).Span));
        }
    }

    public async Task<LfsBatchPayload<LfsBatchResponseObject>> RequestLfsBatchDownloadAsync(
        IEnumerable<GitLfsObject> objects,
        CancellationToken cancellationToken = default)
    {
        ArgumentNullException.ThrowIfNull(objects);

        var payload = new LfsBatchPayload<GitLfsObject>()
        {
            Operation = "download",
            Transfers = ["basic"],
            Objects = objects.ToArray(),
            HashAlgo = "sha256",
        };

        // Serialized with the source-generated JSON context and sent under the LFS media type.
        using var requestContent = JsonContent.Create(
            payload,
            LfsJsonContext.Default.LfsBatchPayloadGitLfsObject,
            new("application/vnd.git-lfs+json"));

        // Uses the field directly without the protocol probe; the path is relative to the remote
        // base address.
        using var request = new HttpRequestMessage(HttpMethod.Post, "info/lfs/objects/batch");
        request.Content = requestContent;
        request.Headers.Accept.ParseAdd("application/vnd.git-lfs+json");

        using var response = await http.SendAsync(request, HttpCompletionOption.ResponseHeadersRead, cancellationToken);
        await GitRemoteException.ThrowIfNotSuccessAsync(response, cancellationToken);

        return await response.Content.ReadFromJsonAsync(
            LfsJsonContext.Default.LfsBatchPayloadLfsBatchResponseObject,
            cancellationToken);
    }

    /// <summary>
    /// Returns the client and, for version 0 servers, a fresh advertisement; for version 2 the
    /// advertisement part is null.
    /// </summary>
    private async ValueTask<(HttpClient Client, V0Refs V0Refs)> GetHttpClientAndRefsAsync(CancellationToken cancellationToken)
    {
        if (serverProtocolVersion is null)
        {
            var v0Advert = await GetRefsV0Async(http, advertiseV2: true, cancellationToken);
            // A null result means GetRefsV0Async saw the "version 2" line.
            serverProtocolVersion = v0Advert is null ? 2 : 0;

            if (serverProtocolVersion >= 2)
            {
                // Added to the default headers so every later POST, including ls-refs and fetch,
                // asks for protocol version 2.
                http.DefaultRequestHeaders.Add("Git-Protocol", "version=2");
            }
            else
            {
                // Capabilities are taken only from this first probe; later calls refetch refs but
                // leave serverCaps as it is.
                serverCaps.UnionWith(v0Advert?.Caps ?? []);
                return new(http, v0Advert);
            }
        }

        // Every later call on a version 0 server requests the advertisement again, so the refs
        // returned are current.
        if (serverProtocolVersion < 2)
        {
            var refs = await GetRefsV0Async(http, advertiseV2: true, cancellationToken);
            return new(http, refs);
        }

        return new(http, null);
    }

    private async ValueTask<HttpClient> GetHttpClientAsync(CancellationToken cancellationToken) => (await GetHttpClientAndRefsAsync(cancellationToken)).Client;

    private static async Task<RemoteRefList> GetRefsV2Async(HttpClient http, CancellationToken cancellationToken)
    {
        using var request = new HttpRequestMessage(HttpMethod.Post, "git-upload-pack");
        request.Headers.Accept.ParseAdd("application/x-git-upload-pack-result");
        // ls-refs is limited to HEAD, branches and tags, and asks for peeled tag ids, symref
        // targets and unborn HEAD reporting.
        using var content = new ByteArrayContent(BuildPkt(
        [
            "command=ls-refs",
            "object-format=sha1",
            "",
            "peel",
            "symrefs",
            "unborn",
            "ref-prefix HEAD",
            "ref-prefix refs/heads/",
            "ref-prefix refs/tags/",
            null,
        ]));

        content.Headers.ContentType = new("application/x-git-upload-pack-request");
        request.Content = content;

        using var response = await http.SendAsync(request, cancellationToken);
        await GitRemoteException.ThrowIfNotSuccessAsync(response, cancellationToken);

        using var stream = await response.Content.ReadAsStreamAsync(cancellationToken);

        string head = null;
        Dictionary<string, GitSha1ObjectId> refs = [];
        Dictionary<GitSha1ObjectId, GitSha1ObjectId> peeled = [];

        await foreach (var line in ReadPktLinesAsync(stream, cancellationToken))
        {
            // Lines that do not parse, such as flush packets with an empty span, are skipped.
            if (TryReadRefLine(line.TrimmedLine, out var item))
            {
                if (item.Unborn)
                {
                    // A HEAD symref line sets the head name to its target and does not add an
                    // entry to refs.
                    head = item.Refname;
                }
                else
                {
                    refs[item.Refname] = item.Sha1;
                }

                if (item.Peeled is not null)
                {
                    // Peeled ids are keyed by the tag object id, not by the ref name.
                    peeled[item.Sha1] = item.Peeled.Value;
                }
            }
        }

        return new(head, refs, peeled);
    }

    private static async Task<V0Refs> GetRefsV0Async(
        HttpClient http,
        bool advertiseV2,
        CancellationToken cancellationToken)
    {
        using var request = new HttpRequestMessage(HttpMethod.Get, "info/refs?service=git-upload-pack");
        request.Headers.Accept.ParseAdd("application/x-git-upload-pack-result");

        if (advertiseV2)
        {
            request.Headers.Add("Git-Protocol", "version=2");
        }

        using var response = await http.SendAsync(request, cancellationToken);
        await GitRemoteException.ThrowIfNotSuccessAsync(response, cancellationToken);

        using var stream = await response.Content.ReadAsStreamAsync(cancellationToken);

        string head = null;
        Dictionary<string, GitSha1ObjectId> refs = [];
        HashSet<string> caps = [];

        await foreach (var line in ReadPktLinesAsync(stream, cancellationToken))
        {
            // A version 2 server answers this request with a capability advertisement whose
            // "version 2" line ends the parse early.
            if (line.TrimmedLine.SequenceEqual(Version2))
            {
                // The server answered with protocol version 2.

                return null;
            }
            else if (TryReadV0Line(line.TrimmedLine, out var item))
            {
                // Only a line with a NUL separator yields capabilities, which in version 0 is the
                // first ref line.
                if (item.Caps is not null)
                {
                    // This is the first ref from the v0 advertisement.

                    foreach (var cap in item.Caps.Split(
                        [' '],
                        StringSplitOptions.RemoveEmptyEntries | StringSplitOptions.TrimEntries))
                    {
                        if (cap.StartsWith("symref=HEAD:"))
                        {
                            // The symref capability names the branch HEAD points to; it is stored
                            // as the head and kept out of caps.
                            head = cap["symref=HEAD:".Length..];
                        }
                        else
                        {
                            _ = caps.Add(cap);
                        }
                    }
                }
                else if (!item.Refname.EndsWith("^{}"))
                {
                    // "refs/tags/x^{}" lines give the peeled id of an annotated tag, not a ref.
                    refs[item.Refname] = item.Sha1;
                }
            }
        }

        return new(head, refs, caps);
    }

    /// <summary>
    /// Encodes strings as pkt-lines: null becomes the flush packet 0000, "" the delimiter 0001, and
    /// any other text gets a hex length prefix and a newline.
    /// </summary>
    private static byte[] BuildPkt(IEnumerable<string> lines)
    {
        using MemoryStream ms = new();
        using (StreamWriter sw = new(ms, new UTF8Encoding(false), -1, leaveOpen: true) { NewLine = "\n" })
        {
            foreach (var line in lines)
            {
                if (line is null)
                {
                    // Flush.

                    sw.Write("0000");
                }
                else if (line == string.Empty)
                {
                    // Delimiter.

                    sw.Write("0001");
                }
                else
                {
                    // The length counts the four header bytes and the newline, so "done" becomes
                    // "0009done\n" because 4 + 5 = 9.
                    sw.WriteLine($"{Encoding.UTF8.GetByteCount(line) + 5:x4}{line}");
                }
            }
        }

        return ms.ToArray();
    }

    /// <summary>
    /// Yields one entry per packet; each payload shares one pooled buffer, so a yielded line is
    /// valid only until the next item is requested.
    /// </summary>
    private static async IAsyncEnumerable<PktLine> ReadPktLinesAsync(
        Stream source,
        [System.Runtime.CompilerServices.EnumeratorCancellation] CancellationToken cancellationToken)
    {
        const int BufferSize = 512;
        var buffer = ArrayPool<byte>.Shared.Rent(BufferSize);
        try
        {
            Memory<byte> memory = default;
            while (true)
            {
                var header = buffer.AsMemory(0, 4);
                var bytesRead = await source.ReadAsync(header, cancellationToken).ConfigureAwait(false);
                // A clean end of stream is accepted only at a packet boundary.
                if (bytesRead is 0)
                {
                    yield break;
                }

                if (bytesRead < header.Length)
                {
                    // A short read of the header is completed, and the stream ending inside a
                    // header throws.
                    await source.ReadExactlyAsync(header.Slice(bytesRead, header.Length - bytesRead), cancellationToken).ConfigureAwait(false);
                }

                // "001e" gives 30, so 26 payload bytes follow.
                var headerLength = HexToInt32(header.Span);
                if (headerLength < 4)
                {
                    // Flush (0000), delimiter (0001), response-end (0002) and other special packets carry no payload.

                    yield return new PktLine(flush: true);
                    continue;
                }
                else if (headerLength > buffer.Length)
                {
                    ArrayPool<byte>.Shared.Return(buffer);
                    buffer = ArrayPool<byte>.Shared.Rent(headerLength);
                }

                memory = buffer.AsMemory(0, headerLength - 4);
                await source.ReadExactlyAsync(memory, cancellationToken).ConfigureAwait(false);
                yield return new PktLine(memory);
            }
        }
        finally
        {
            ArrayPool<byte>.Shared.Return(buffer);
        }
    }

    internal static bool TryReadRefLine(ReadOnlySpan<byte> line, out (string Refname, GitSha1ObjectId Sha1, bool Unborn, GitSha1ObjectId? Peeled) item)
    {
        // Expects "<id> <rest>"; a line without a space or with an id that does not parse returns
        // false.
        var iSpace = line.IndexOf((byte)' ');
        if (iSpace > 0 && GitSha1ObjectId.TryParse(line[0..iSpace], out var sha1))
        {
            var after = line[(iSpace + 1)..];
            if (after.StartsWith(HeadPrefix))
            {
                // A symbolic-ref to short custom initial branch (usually main or master).

                item = (Encoding.UTF8.GetString(after[HeadPrefix.Length..]), sha1, true, default(GitSha1ObjectId?));
                return true;
            }
            else if (after.StartsWith(RefsPrefix))
            {
                // Either a full ref or a full ref with a peeled target (ie, an annotated tag).

                var iSpace2 = after.IndexOf((byte)' ');
                // A ref name with no trailing attribute is a plain ref.
                if (iSpace2 is < 0)
                {
                    item = (Encoding.UTF8.GetString(after), sha1, false, default(GitSha1ObjectId?));
                    return true;
                }
                else if (after[(iSpace2 + 1)..].StartsWith(PeeledPrefex))
                {
                    // Starts with peeled:

                    if (GitSha1ObjectId.TryParse(after[(iSpace2 + PeeledPrefex.Length + 1)..], out var peeledSha1))
                    {
                        // The ref name is the part before the space and the peeled id follows the
                        // "peeled:" prefix.
                        item = (Encoding.UTF8.GetString(after[0..iSpace2]), sha1, false, peeledSha1);
                        return true;
                    }
                }
            }
        }

        item = default;
        return false;
    }

    /// <summary>
    /// Parses a version 0 advertisement line as "&lt;id&gt; &lt;name&gt;", or "&lt;id&gt;
    /// &lt;name&gt;\0&lt;caps&gt;" for the first one, where Caps is null when there is no NUL.
    /// </summary>
    internal static bool TryReadV0Line(ReadOnlySpan<byte> line, out (string Refname, GitSha1ObjectId Sha1, string Caps) item)
    {
        var iSpace = line.IndexOf((byte)' ');
        if (iSpace > 0 && GitSha1ObjectId.TryParse(line[0..iSpace], out var sha1))
        {
            var after = line[(iSpace + 1)..];
            var iNull = after.IndexOf((byte)'\0');
            if (iNull >= 0)
            {
                // Trailing newlines are trimmed from the capability text only.
                item = (Encoding.UTF8.GetString(after[0..iNull]), sha1, Encoding.UTF8.GetString(after[(iNull + 1)..].Trim((byte)'\n')));
                return true;
            }
            else if (after.StartsWith(RefsPrefix) && after.IndexOf((byte)' ') < 0)
            {
                item = (Encoding.UTF8.GetString(after), sha1, null);
                return true;
            }
        }

        item = default;
        return false;
    }

    /// <summary>
    /// Reads exactly four hex digits, most significant first, so h must hold at least four bytes.
    /// </summary>
    internal static int HexToInt32(ReadOnlySpan<byte> h) =>
        HexToInt32(h[3]) |
        HexToInt32(h[2]) << 4 |
        HexToInt32(h[1]) << 8 |
        HexToInt32(h[0]) << 12;

    /// <summary>
    /// Upper and lower case are accepted; any other byte counts as 0 instead of failing.
    /// </summary>
    internal static int HexToInt32(byte b) =>
        b switch
        {
            >= (byte)'A' and <= (byte)'F' => b - 'A' + 10,
            >= (byte)'0' and <= (byte)'9' => b - '0',
            >= (byte)'a' and <= (byte)'f' => b - 'a' + 10,
            _ => 0,
        };

    private sealed record V0Refs(string Head, IReadOnlyDictionary<string, GitSha1ObjectId> Refs, HashSet<string> Caps);

    /// <summary>
    /// The flush constructor leaves Line empty, so callers test Flush or IsEmpty before reading the
    /// channel byte.
    /// </summary>
    private readonly struct PktLine(ReadOnlyMemory<byte> line)
    {
        public PktLine(bool flush)
            : this(default(ReadOnlyMemory<byte>)) => Flush = flush;

        public ReadOnlyMemory<byte> Line => line;

        public bool Flush { get; }

        /// <summary>
        /// Strips trailing newlines so ref lines compare and parse without them.
        /// </summary>
        public ReadOnlySpan<byte> TrimmedLine => Line.Span.TrimEnd((byte)'\n');
    }

    /// <summary>
    /// Streams a byte prefix followed by a second stream; the second stream is read from its
    /// current position and is not disposed here.
    /// </summary>
    private sealed class DualContent(byte[] content1, Stream content2) : HttpContent
    {
        protected override async Task SerializeToStreamAsync(Stream stream, TransportContext context)
        {
            await stream.WriteAsync(content1).ConfigureAwait(false);
            await content2.CopyToAsync(stream).ConfigureAwait(false);
        }

        protected override bool TryComputeLength(out long length)
        {
            if (content2.CanSeek)
            {
                // For a 100-byte prefix and a 1000-byte stream at position 200, the length is 100
                // + 800 = 900.
                length = content1.Length + content2.Length - content2.Position;
                return true;
            }

            // Returning false for unseekable streams leaves the length unknown, so the request is
            // sent without a Content-Length.
            length = 0;
            return false;
        }
    }
}
