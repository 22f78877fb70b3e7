namespace Privobex.BuildMaster.Data
{
    public static partial class DB
    {
        /// <summary>
        /// When the retention policy's latest execution was queued, or null when it never ran (the Retention
        /// Policy Dispatcher runs each policy once a day).
        /// </summary>
        public static DateTime? RetentionPolicies_GetLastExecutionDate(int? RetentionPolicy_Id, DateTime? LastExecution_Date = null) => Context.Default.RetentionPolicies_GetLastExecutionDate(RetentionPolicy_Id, LastExecution_Date);

        public sealed partial class Context : global::Privobex.BuildMaster.Data.BuildMasterDatabaseContext
        {
            public DateTime? RetentionPolicies_GetLastExecutionDate(int? RetentionPolicy_Id, DateTime? LastExecution_Date = null)
                => base.ExecuteScalar<DateTime?>("RetentionPolicies_GetLastExecutionDate", ArgFactory.RetentionPolicies_GetLastExecutionDate(RetentionPolicy_Id, LastExecution_Date), 1);

            private static partial class ArgFactory
            {
                public static global::Privobex.Data.GenericDbParameter[] RetentionPolicies_GetLastExecutionDate(int? RetentionPolicy_Id, DateTime? LastExecution_Date)
                {
                    return new global::Privobex.Data.GenericDbParameter[]
                    {
                        new global::Privobex.Data.GenericDbParameter("@RetentionPolicy_Id", global::System.Data.DbType.Int32, -1, global::System.Data.ParameterDirection.Input, RetentionPolicy_Id),
                        new global::Privobex.Data.GenericDbParameter("@LastExecution_Date", global::System.Data.DbType.DateTime, -1, global::System.Data.ParameterDirection.InputOutput, LastExecution_Date),
                    };
                }
            }
        }
    }
}
