namespace Privobex.Extensions.Docker;
[global::System.Text.Json.Serialization.JsonSourceGenerationOptionsAttribute(GenerationMode = global::System.Text.Json.Serialization.JsonSourceGenerationMode.Metadata, PropertyNamingPolicy = global::System.Text.Json.Serialization.JsonKnownNamingPolicy.CamelCase)]
[global::System.Text.Json.Serialization.JsonSerializableAttribute(typeof(global::Privobex.Extensions.Docker.RootLogNode))]
internal sealed partial class DockerClientJsonContext : global::System.Text.Json.Serialization.JsonSerializerContext
{
}
