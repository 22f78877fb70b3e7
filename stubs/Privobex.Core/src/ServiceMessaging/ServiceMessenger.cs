// Replacement for the maker's core library: only the members this product calls.
namespace Privobex.ServiceMessaging;

/// <summary>A messenger between the parts of the program; the internal server stays in this process.</summary>
public sealed class ServiceMessenger
{
    private ServiceMessenger(bool isInternal) => this.IsInternal = isInternal;

    public bool IsInternal { get; }

    public static ServiceMessenger CreateInternalServer() => new(true);
}
