namespace Privobex.BuildMaster.Data
{
    public static partial class DB
    {
        /// <summary>
        /// The event occurrences that no listener has been told of yet, oldest first; each is returned once
        /// (the Event Listener Dispatcher tells the listeners of them).
        /// </summary>
        public static IList<Tables.EventOccurences_Extended> Events_DispatchEventOccurrences() => Context.Default.Events_DispatchEventOccurrences();

        /// <summary>Records that the automatic build trigger ran now (its last run, as the trigger list shows it).</summary>
        public static void RepositoryMonitors_RecordRun(int? RepositoryMonitor_Id) => Context.Default.RepositoryMonitors_RecordRun(RepositoryMonitor_Id);

        public sealed partial class Context : global::Privobex.BuildMaster.Data.BuildMasterDatabaseContext
        {
            public IList<Tables.EventOccurences_Extended> Events_DispatchEventOccurrences()
                => this.EnumerateTable<Tables.EventOccurences_Extended>("Events_DispatchEventOccurrences", []).ToList();

            public void RepositoryMonitors_RecordRun(int? RepositoryMonitor_Id)
                => this.ExecuteNonQuery("RepositoryMonitors_RecordRun", [new global::Privobex.Data.GenericDbParameter("@RepositoryMonitor_Id", global::System.Data.DbType.Int32, -1, global::System.Data.ParameterDirection.Input, RepositoryMonitor_Id)]);
        }
    }
}
