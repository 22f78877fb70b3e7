namespace Privobex.Agents;

/// <summary>A command whose final reply carries a <typeparamref name="TResponse"/>.</summary>
public abstract class AgentCommand<TResponse> : AgentCommand, IAgentCommandWithResponse
{
    /// <summary>Computes the response on the agent.</summary>
    public virtual Task<TResponse> GetResponseAsync() => throw new NotSupportedException(this.GetType().Name + " cannot be executed here.");

    public abstract void SerializeResponse(Stream stream, TResponse result);
    public abstract TResponse DeserializeResponse(Stream stream);

    internal override async Task RunAsync(Stream response)
    {
        var result = await this.GetResponseAsync().ConfigureAwait(false);
        this.SerializeResponse(response, result);
    }

    object IAgentCommandWithResponse.DeserializeResponse(Stream stream) => this.DeserializeResponse(stream);
}
