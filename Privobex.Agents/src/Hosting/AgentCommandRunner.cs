namespace Privobex.Agents.Hosting;

/// <summary>
/// Runs one command received by an agent and sends its replies: progress as code 1 (the command's
/// 16-byte id, then the data) and the final reply as code 0 (the id, then status 0 and the
/// response, or status 1, the error message and its details), the layout
/// <see cref="Connections.CommandResponseProcessor"/> reads.
/// </summary>
internal static class AgentCommandRunner
{
    /// <summary>
    /// Reads a command sent as its message type code and its serialized form (the id first), in the
    /// order commands arrive, and returns what runs it and sends its replies through the given sender.
    /// </summary>
    public static Func<Func<int, Stream, Task>, Task> Receive(int messageTypeCode, Stream data)
    {
        var id = Guid.Empty;
        AgentCommand command = null;
        try
        {
            command = AgentCommand.Create(messageTypeCode);
            if (command == null)
            {
                // The id is still read, so the sender's request fails rather than waits.
                var idBytes = new byte[16];
                if (data.ReadBlock(idBytes, 0, 16) == 16)
                    id = new Guid(idBytes);
                throw new AgentConnectionException(AgentConnectionError.InvalidMessageType, $"Unknown command type {messageTypeCode}.");
            }

            command.DeserializeInternal(data);
            id = command.Id.GetValueOrDefault();
            command.OnReceived();
            return send => RunAsync(command, send);
        }
        catch (Exception ex)
        {
            // a command whose body fails after its id was read still answers under that id
            var error = Error(command?.Id ?? id, ex);
            return send => send(0, error);
        }
    }

    private static async Task RunAsync(AgentCommand command, Func<int, Stream, Task> send)
    {
        var id = command.Id.GetValueOrDefault();
        Stream reply;
        try
        {
            command.ProgressSink = progress => send(1, Body(id, null, new MemoryStream(progress, false))).GetAwaiter().GetResult();

            using var response = new MemoryStream();
            await command.RunAsync(response).ConfigureAwait(false);
            response.Position = 0;
            reply = Body(id, 0, response);
        }
        catch (Exception ex)
        {
            reply = Error(id, ex);
        }

        await send(0, reply).ConfigureAwait(false);
    }

    private static MemoryStream Error(Guid id, Exception ex)
    {
        using var error = new MemoryStream();
        using (var writer = new BinaryWriter(error, PrivobexLib.UTF8Encoding, true))
        {
            writer.Write(ex.Message ?? ex.GetType().Name);
            writer.Write(ex.ToString());
        }
        error.Position = 0;
        return Body(id, 1, error);
    }

    private static MemoryStream Body(Guid id, byte? status, Stream payload)
    {
        var body = new MemoryStream();
        body.Write(id.ToByteArray(), 0, 16);
        if (status.HasValue)
            body.WriteByte(status.Value);
        payload.CopyTo(body);
        body.Position = 0;
        return body;
    }
}
