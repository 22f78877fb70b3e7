using System.Net;

namespace Privobex.Agents;

/// <summary>An agent's inbound connection as a pull server sees it; values can be attached while validating it.</summary>
public interface IPullConnection
{
    EndPoint EndPoint { get; }
    Version ServerVersion { get; }
    void SetValue(string key, object value);
    bool TryGetValue(string key, out object value);
}
