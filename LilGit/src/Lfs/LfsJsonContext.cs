using System.Diagnostics.CodeAnalysis;
using System.Text.Json.Serialization;

namespace LilGit.Lfs;

[JsonSerializable(typeof(LfsBatchPayload<GitLfsObject>))]
[JsonSerializable(typeof(LfsBatchPayload<LfsBatchResponseObject>))]
[JsonSourceGenerationOptions(PropertyNamingPolicy = JsonKnownNamingPolicy.SnakeCaseLower)]
internal sealed partial class LfsJsonContext : JsonSerializerContext
{
}
