using System.Linq;
using System.Threading.Tasks;
using Privobex.Extensibility.Agents;

namespace Privobex.BuildMaster
{
    // The older pages' helpers.
    public static partial class Util
    {
        /// <summary>The value, or <paramref name="otherwise"/> when it is null or DBNull.</summary>
        public static T Coalesce<T>(object value, T otherwise) => value == null || value is DBNull ? otherwise : (T)value;

        /// <summary>The first value that is neither null nor DBNull, or null.</summary>
        public static object Coalesce(params object[] values) => values?.FirstOrDefault(v => v != null && !(v is DBNull));

        /// <summary>
        /// The result paired with the first match equal to the value (arguments: match, result, match, result, ...);
        /// a last unpaired argument is the result when none matches, else the type's default.
        /// </summary>
        public static TResult Decode<TResult>(object value, params object[] matchesAndResults) => Decode<TResult, object>(value, matchesAndResults);

        public static TResult Decode<TResult>(object value, object match, TResult result, TResult otherwise) => object.Equals(value, match) ? result : otherwise;

        public static TResult Decode<TResult, TValue>(TValue value, params object[] matchesAndResults)
        {
            var args = matchesAndResults ?? new object[0];
            for (int i = 0; i + 1 < args.Length; i += 2)
            {
                if (object.Equals(value, args[i]))
                    return (TResult)args[i + 1];
            }

            return args.Length % 2 == 1 ? (TResult)args[args.Length - 1] : default;
        }

        public static class Proxy
        {
            /// <summary>The stored provider with the id, recreated from its configuration.</summary>
            public static Proxies.ProxiedProvider CreateProviderProxy(int providerId) => new Proxies.ProxiedProvider(Providers.CreateProviderFromId(providerId));
        }

        public static class Agents
        {
            /// <summary>The agent of the server with the id, as its configuration describes it.</summary>
            public static Agent CreateAgentFromId(int serverId) => Task.Run(() => Factory.CreateAgentAsync(serverId)).GetAwaiter().GetResult();
        }

        public static class ConfigurationFiles
        {
            /// <summary>The version's contents as deployed to the server: its template filled from the instance and the variables.</summary>
            public static byte[] GetConfigurationFileContents(Data.Tables.ConfigurationFileVersions_Extended configFile, string releaseNumber, int serverId, bool forceMostRecentTemplate)
                => Data.DUtil.GetConfigurationFileContents(configFile, null, releaseNumber, serverId, forceMostRecentTemplate);
        }
    }
}
