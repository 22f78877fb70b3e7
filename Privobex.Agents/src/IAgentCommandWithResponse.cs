namespace Privobex.Agents;

/// <summary>A command whose final reply carries data.</summary>
public interface IAgentCommandWithResponse
{
    object DeserializeResponse(Stream stream);
}
