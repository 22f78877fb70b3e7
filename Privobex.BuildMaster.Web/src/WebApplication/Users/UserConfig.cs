/*
 * Keeps a per-user "last visited URL" setting, read and written through the Config base class,
 * which gets its storage from a nested source that calls the user-configuration stored procedures.
 * Each access to LastVisitedUrl builds a fresh UserConfig for the current web user's display name,
 * and does nothing when no web user context is available.
 */
using Privobex.BuildMaster.Data;
using Privobex.BuildMaster.Web.Security;
using Privobex.Configuration;
using Privobex.Configuration.Sources;

namespace Privobex.BuildMaster.Web.WebApplication.Users
{
    internal sealed class UserConfig : Config
    {
        /// <summary>
        /// DB source for settings
        /// </summary>
        private readonly UserConfigDatabaseSource configSource = new UserConfigDatabaseSource();

        private UserConfig(string userName)
            : base(userName)
        {
        }
        /// <summary>
        /// Returns null when no web user is available; otherwise builds a new object on every call,
        /// keyed by the display name.
        /// </summary>
        private static UserConfig Instance
        {
            get
            {
                if (!WebUserContext.IsAvailable)
                    return null;

                return new UserConfig(WebUserContext.UserInfo.DisplayName);
            }
        }

        public static string LastVisitedUrl
        {
            get
            {
                var config = Instance;
                // Gives null rather than throwing when there is no current user.
                return config != null ? config.ReadValue("LastVisitedUrl") : null;
            }
            set
            {
                if (Instance != null)
                    Instance.WriteValue("LastVisitedUrl", value);
            }
        }

        protected override IConfigSource GetConfigSource()
        {
            // A single static source serves every instance.
            return userConfigDatabaseSource;
        }

        private static readonly UserConfigDatabaseSource userConfigDatabaseSource = new UserConfigDatabaseSource();
        private class UserConfigDatabaseSource : IConfigSource
        {
            string IConfigSource.ReadConfigValue(string scope, string key)
            {
                // A null scope reads as no value, without touching the database.
                if (scope == null)
                    return null;

                var proc = StoredProcs.UserConfiguration_GetValue(scope, key, null);
                proc.ExecuteNonQuery();

                // The value is taken from the procedure after it runs, so the execute call must
                // come first.
                return proc.Value_Text;
            }
            void IConfigSource.WriteConfigValue(string scope, string key, string value)
            {
                // Writes with a null scope are dropped silently.
                if (scope == null)
                    return;

                StoredProcs.UserConfiguration_SetValue(scope, key, value).ExecuteNonQuery();
            }
        }
    }
}
