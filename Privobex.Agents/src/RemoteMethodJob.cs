using System.Reflection;
using System.Runtime.ExceptionServices;
using Privobex.Serialization;

namespace Privobex.Agents;

/// <summary>
/// Calls a method on the agent: the method, its target and its arguments travel as
/// <see cref="RemoteMethodSerializer"/> writes them; a method returning a task is awaited and its
/// result is the response.
/// </summary>
internal sealed class RemoteMethodJob : RemoteJob
{
    private byte[] call = [];

    public RemoteMethodJob()
    {
    }
    public RemoteMethodJob(MethodBase method, object target, object[] arguments)
    {
        using var buffer = new MemoryStream();
        RemoteMethodSerializer.Serialize(method, target, arguments, buffer);
        this.call = buffer.ToArray();
    }

    public override async Task<object> ExecuteAsync(CancellationToken cancellationToken)
    {
        var call = RemoteMethodSerializer.Deserialize(new MemoryStream(this.call, false));
        object result;
        try
        {
            result = call.Method.Invoke(call.TargetObject, call.Arguments);
        }
        catch (TargetInvocationException ex) when (ex.InnerException != null)
        {
            ExceptionDispatchInfo.Capture(ex.InnerException).Throw();
            throw;
        }

        if (result is Task task)
        {
            await task.ConfigureAwait(false);
            var returnType = (call.Method as MethodInfo)?.ReturnType;
            result = returnType != null && returnType.IsGenericType ? returnType.GetProperty(nameof(Task<object>.Result)).GetValue(task) : null;
        }

        return result;
    }
    public override void Serialize(Stream stream)
    {
        SlimBinaryFormatter.WriteLength(stream, this.call.Length);
        stream.Write(this.call, 0, this.call.Length);
    }
    public override void Deserialize(Stream stream)
    {
        this.call = new byte[SlimBinaryFormatter.ReadLength(stream)];
        if (stream.ReadBlock(this.call, 0, this.call.Length) != this.call.Length)
            throw new EndOfStreamException();
    }
    public override void SerializeResponse(Stream stream, object result) => RemoteMethodSerializer.SerializeResponse(stream, result);
    public override object DeserializeResponse(Stream stream) => RemoteMethodSerializer.DeserializeResponse(stream);
}
