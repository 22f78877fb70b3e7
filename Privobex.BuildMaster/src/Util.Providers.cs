using Privobex.BuildMaster.Data;
using Privobex.BuildMaster.Extensibility.Providers;
using Privobex.BuildMaster.Extensibility.Providers.Database;
using Privobex.BuildMaster.Extensibility.Providers.IssueTracking;
using Privobex.BuildMaster.Extensibility.Providers.SourceControl;

namespace Privobex.BuildMaster
{
    public static partial class Util
    {
        /// <summary>
        /// Providers of the older extensibility model: stored as persisted-object XML, recreated by id.
        /// </summary>
        public static class Providers
        {
            /// <summary>
            /// The stored provider with the id, recreated from its configuration.
            /// </summary>
            public static TProvider CreateProviderFromId<TProvider>(int providerId) where TProvider : ProviderBase
            {
                var provider = StoredProcs.Providers_GetProvider(providerId).Execute().FirstOrDefault()
                    ?? throw new ArgumentException("There is no provider with id " + providerId + ".", nameof(providerId));

                return (TProvider)Persistence.DeserializeFromPersistedObjectXml(provider.Provider_Configuration);
            }

            /// <summary>
            /// The stored provider with the id, of whatever type it is.
            /// </summary>
            public static ProviderBase CreateProviderFromId(int providerId) => CreateProviderFromId<ProviderBase>(providerId);

            /// <summary>
            /// The stored provider with the id, working through the agent (disposed with the
            /// provider when <paramref name="ownsAgent"/> is true).
            /// </summary>
            public static TProvider CreateProviderFromId<TProvider>(int providerId, Extensibility.Agents.BuildMasterAgent agent, bool ownsAgent) where TProvider : ProviderBase
            {
                var provider = CreateProviderFromId<TProvider>(providerId);
                provider.SetAgent(Extensibility.Agents.AgentBase.FromAgent(agent), ownsAgent);
                return provider;
            }

            /// <summary>
            /// The <see cref="Domains.ProviderTypes"/> code of a provider type, from its base class;
            /// for a type of none of them, null or (when <paramref name="throwIfNotFound"/>) an error.
            /// </summary>
            public static string GetProviderTypeCode(Type providerType, bool throwIfNotFound = true)
            {
                if (typeof(DatabaseProviderBase).IsAssignableFrom(providerType))
                    return Domains.ProviderTypes.Database;
                if (typeof(IssueTrackingProviderBase).IsAssignableFrom(providerType))
                    return Domains.ProviderTypes.IssueTracking;
                if (typeof(SourceControlProviderBase).IsAssignableFrom(providerType))
                    return Domains.ProviderTypes.SourceControl;
                if (typeof(Extensibility.Providers.UserDirectory.UserDirectoryProviderBase).IsAssignableFrom(providerType))
                    return Domains.ProviderTypes.Directory;

                return throwIfNotFound ? throw new ArgumentException(providerType + " is not a provider type.", nameof(providerType)) : null;
            }
        }
    }
}
