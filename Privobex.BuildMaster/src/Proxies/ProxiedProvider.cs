using System;
using Privobex.BuildMaster.Extensibility.Providers;

namespace Privobex.BuildMaster.Proxies
{
    /// <summary>
    /// A stored provider as the older pages use it: asked for the service (interface or base class) they
    /// need, and disposed with its agent when done.
    /// </summary>
    public sealed class ProxiedProvider : IDisposable
    {
        private readonly ProviderBase provider;

        public ProxiedProvider(ProviderBase provider) => this.provider = provider ?? throw new ArgumentNullException(nameof(provider));

        /// <summary>The provider as <typeparamref name="T"/>, or null when it is not one.</summary>
        public T TryGetService<T>() where T : class => this.provider as T;

        public void Dispose() => this.provider.Dispose();
    }
}
