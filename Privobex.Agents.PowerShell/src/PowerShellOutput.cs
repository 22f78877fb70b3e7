/*
 * Takes a snapshot of a pipeline's output objects and error records as lists, and turns the errors
 * into exceptions on request.
 */
using System.Management.Automation;
using System.Runtime.InteropServices;

namespace Privobex.Agents.PowerShell;

internal sealed class PowerShellOutput
{
    public PowerShellOutput(IEnumerable<PSObject> output, PSDataStreams streams)
    {
        this.Output = [.. output];

        var error = streams.Error;
        // The list is presized to the stream's count and filled through its span. This keeps the
        // snapshot valid after the stream is cleared.
        var copy = new List<ErrorRecord>(error.Count);
        CollectionsMarshal.SetCount(copy, error.Count);
        var cspan = CollectionsMarshal.AsSpan(copy);

        var i = 0;
        foreach (var err in error)
        {
            cspan[i] = err;
            i++;
        }

        this.Error = copy;
    }

    public IList<PSObject> Output { get; }
    public IList<ErrorRecord> Error { get; }

    public void ThrowIfAnyErrors()
    {
        // A single error is thrown as its own exception. Two or more are wrapped in an
        // AggregateException, and none throws nothing.
        if (this.Error.Count == 1)
            throw GetException(this.Error[0]);
        if (this.Error.Count > 1)
            throw new AggregateException(this.Error.Select(GetException));
    }

    private static Exception GetException(ErrorRecord error)
    {
        // A record without an exception falls back to a plain Exception that carries the record's
        // text.
        if (error.Exception != null)
            return error.Exception;
        else
            return new Exception(error.ToString());
    }
}
