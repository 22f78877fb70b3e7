using System.Text.Json.Serialization;

namespace Privobex.Extensions.Docker;

/// <summary>
/// Records are bound from the build progress log JSON by the property names given; a JSON field
/// spelled differently stays at its default. Started, Completed and Error are nullable here, so a
/// step not yet begun, still running or without failure reads as null rather than a default time or
/// empty text. Status entries and LogNode entries refer back to a step through its Digest, and
/// LogNode Data arrives as base64 text decoded into bytes.
/// </summary>
internal sealed record Vertex(
	// hash of the operation
	[property: JsonPropertyName("digest")] string Digest,

	// human-readable name, i.e. RUN command
	[property: JsonPropertyName("name")] string Name,

	// time of start
	[property: JsonPropertyName("started")] DateTime? Started,

	// time of completion
	[property: JsonPropertyName("completed")] DateTime? Completed,

	[property: JsonPropertyName("error")] string? Error);

// StatusResponse is the response of buildkit LogStatus
internal sealed record Status(
	// id of the status line, such as # of transferring..
	[property: JsonPropertyName("id")] string Id,

	// digest of corresponding operation (Vertex.Digest)
	[property: JsonPropertyName("vertex")] string Vertex,

	// name - human readable name of the status line
	[property: JsonPropertyName("name")] string Name,

	// current - # of bytes fetched for the particular status id
	[property: JsonPropertyName("current")] long Current,

	// timestamp of the status
	[property: JsonPropertyName("timestamp")] DateTime Timestamp,

	// started - time when the operation is started (e.g. start downloading data)
	[property: JsonPropertyName("started")] DateTime Started,

	// completed - time when the operation is completed (e.g. download completed)
	[property: JsonPropertyName("completed")] DateTime? Completed);

// RootLogNode is the outermost node of build logs
// It contains the logs, status and vertex of the dockerfile build
internal sealed record RootLogNode(
	[property: JsonPropertyName("vertexes")] Vertex[] Vertexes,

	[property: JsonPropertyName("statuses")] Status[] Statuses,

	[property: JsonPropertyName("logs")] LogNode[] Logs);

// LogNode is a single log of the build.
// It contains the data of the log, vertex digest, timestamp
internal sealed record LogNode(
	[property: JsonPropertyName("vertex")] string Vertex,

	[property: JsonPropertyName("stream")] int Stream,

	[property: JsonPropertyName("data")] byte[] Data,

	[property: JsonPropertyName("timestamp")] DateTime Timestamp);
