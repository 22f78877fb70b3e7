namespace Privobex.BuildMaster.Data
{
    public static partial class DB
    {
        /// <summary>
        /// Retrieves BuildMaster configuration.
        /// </summary>
        public static System.Collections.Generic.IList<Tables.Configuration> Configuration_GetConfiguration()
        {
            // ToList loads every configuration row into memory at once.
            return System.Linq.Enumerable.ToList(Context.Default.Configuration_GetConfiguration());
        }
        /// <summary>
        /// Retrieves BuildMaster configuration.
        /// </summary>
        public static System.Threading.Tasks.Task<System.Collections.Generic.IList<Tables.Configuration>> Configuration_GetConfigurationAsync()
        {
            // This is the async counterpart and returns the materialized list once the task
            // completes.
            return Context.Default.Configuration_GetConfigurationAsync();
        }
        /// <summary>
        /// Retrieves a specific configuration key's value.
        /// </summary>
        /// <param name="Key_Name">BuildMaster configuration key name.</param>
        public static Tables.Configuration Configuration_GetValue(string Key_Name)
        {
            // The key name is passed as given, so any case or whitespace handling is left to the
            // database.
            return Context.Default.Configuration_GetValue(Key_Name);
        }
        /// <summary>
        /// Retrieves a specific configuration key's value.
        /// </summary>
        /// <param name="Key_Name">BuildMaster configuration key name.</param>
        public static System.Threading.Tasks.Task<Tables.Configuration> Configuration_GetValueAsync(string Key_Name)
        {
            // The task is returned without awaiting, the same pattern as the synchronous overload.
            return Context.Default.Configuration_GetValueAsync(Key_Name);
        }
        /// <summary>
        /// Sets a specific configuration key's value.
        /// </summary>
        /// <param name="Key_Name">BuildMaster configuration key name.</param>
        /// <param name="Value_Text">New configuration key value.</param>
        public static void Configuration_SetValue(string Key_Name, string Value_Text)
        {
            // Nothing is returned, so a caller cannot tell from this method whether the key
            // already existed.
            Context.Default.Configuration_SetValue(Key_Name, Value_Text);
        }
        /// <summary>
        /// Sets a specific configuration key's value.
        /// </summary>
        /// <param name="Key_Name">BuildMaster configuration key name.</param>
        /// <param name="Value_Text">New configuration key value.</param>
        public static System.Threading.Tasks.Task Configuration_SetValueAsync(string Key_Name, string Value_Text)
        {
            // The async overload sends the same key and value in the same order as the synchronous
            // one.
            return Context.Default.Configuration_SetValueAsync(Key_Name, Value_Text);
        }
    }
}
