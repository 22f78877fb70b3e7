using Privobex.BuildMaster.Extensibility.Providers;

namespace Privobex.BuildMaster.Extensibility.Actions;

/// <summary>
/// An action that works through a provider of the type <typeparamref name="TProvider"/>.
/// </summary>
public abstract class ProviderBasedAction<TProvider> : ProviderBasedAction
    where TProvider : ProviderBase
{
}
