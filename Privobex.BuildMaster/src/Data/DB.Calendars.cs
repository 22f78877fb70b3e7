namespace Privobex.BuildMaster.Data
{
    public static partial class DB
    {
        /// <summary>
        /// Retrieves the deployments scheduled for a given date range.
        /// </summary>
        /// <param name="ExecutionRunState_Code">Pipeline execution state code.</param>
        /// <param name="Start_Date">One end of the range to find calendar data.</param>
        /// <param name="End_Date">One end of the range to find calendar data.</param>
        /// <param name="Application_Id">Filters results by the specified application ID.</param>
        /// <param name="Environment_Id">Filters results by the specified environment ID.</param>
        /// <param name="Pipeline_Name">Filters results by the specified pipeline name.</param>
        /// <param name="PipelineStage_Name">Filters results by the specified pipeline stage name.</param>
        public static System.Collections.Generic.IList<Tables.Calendars_Deployments> Calendars_GetDeployments(string ExecutionRunState_Code, System.Nullable<System.DateTime> Start_Date, System.Nullable<System.DateTime> End_Date, System.Nullable<int> Application_Id = null, System.Nullable<int> Environment_Id = null, string Pipeline_Name = null, string PipelineStage_Name = null)
        {
            // ToList runs the stored procedure and reads every row before returning, so callers
            // get a detached list and no open reader; the unfiltered parameters are passed through
            // as null.
            return System.Linq.Enumerable.ToList(Context.Default.Calendars_GetDeployments(ExecutionRunState_Code, Start_Date, End_Date, Application_Id, Environment_Id, Pipeline_Name, PipelineStage_Name));
        }
        /// <summary>
        /// Retrieves the deployments scheduled for a given date range.
        /// </summary>
        /// <param name="ExecutionRunState_Code">Pipeline execution state code.</param>
        /// <param name="Start_Date">One end of the range to find calendar data.</param>
        /// <param name="End_Date">One end of the range to find calendar data.</param>
        /// <param name="Application_Id">Filters results by the specified application ID.</param>
        /// <param name="Environment_Id">Filters results by the specified environment ID.</param>
        /// <param name="Pipeline_Name">Filters results by the specified pipeline name.</param>
        /// <param name="PipelineStage_Name">Filters results by the specified pipeline stage name.</param>
        public static System.Threading.Tasks.Task<System.Collections.Generic.IList<Tables.Calendars_Deployments>> Calendars_GetDeploymentsAsync(string ExecutionRunState_Code, System.Nullable<System.DateTime> Start_Date, System.Nullable<System.DateTime> End_Date, System.Nullable<int> Application_Id = null, System.Nullable<int> Environment_Id = null, string Pipeline_Name = null, string PipelineStage_Name = null)
        {
            // The task is returned without awaiting, so no state machine is built here and any
            // exception surfaces when the caller awaits the task.
            return Context.Default.Calendars_GetDeploymentsAsync(ExecutionRunState_Code, Start_Date, End_Date, Application_Id, Environment_Id, Pipeline_Name, PipelineStage_Name);
        }
        /// <summary>
        /// Retrieves the release target dates for a given rolling date range.
        /// </summary>
        /// <param name="Start_Date">One end of the range to find calendar data.</param>
        /// <param name="End_Date">One end of the range to find calendar data.</param>
        /// <param name="Application_Id">Filters results by the specified application ID.</param>
        /// <param name="Environment_Id">Filters results by the specified environment ID.</param>
        /// <param name="Pipeline_Name">Filters results by the specified pipeline name.</param>
        /// <param name="PipelineStage_Name">Filters results by the specified pipeline stage name.</param>
        public static System.Collections.Generic.IList<Tables.Calendars_ReleaseTargetDates> Calendars_GetReleaseTargetDates(System.Nullable<System.DateTime> Start_Date, System.Nullable<System.DateTime> End_Date, System.Nullable<int> Application_Id = null, System.Nullable<int> Environment_Id = null, string Pipeline_Name = null, string PipelineStage_Name = null)
        {
            // ToList materializes all rows at once, so a wide date range with no application,
            // environment or pipeline filter loads the whole result into memory.
            return System.Linq.Enumerable.ToList(Context.Default.Calendars_GetReleaseTargetDates(Start_Date, End_Date, Application_Id, Environment_Id, Pipeline_Name, PipelineStage_Name));
        }
        /// <summary>
        /// Retrieves the release target dates for a given rolling date range.
        /// </summary>
        /// <param name="Start_Date">One end of the range to find calendar data.</param>
        /// <param name="End_Date">One end of the range to find calendar data.</param>
        /// <param name="Application_Id">Filters results by the specified application ID.</param>
        /// <param name="Environment_Id">Filters results by the specified environment ID.</param>
        /// <param name="Pipeline_Name">Filters results by the specified pipeline name.</param>
        /// <param name="PipelineStage_Name">Filters results by the specified pipeline stage name.</param>
        public static System.Threading.Tasks.Task<System.Collections.Generic.IList<Tables.Calendars_ReleaseTargetDates>> Calendars_GetReleaseTargetDatesAsync(System.Nullable<System.DateTime> Start_Date, System.Nullable<System.DateTime> End_Date, System.Nullable<int> Application_Id = null, System.Nullable<int> Environment_Id = null, string Pipeline_Name = null, string PipelineStage_Name = null)
        {
            // This passes the same six arguments in the same order as the synchronous overload;
            // keep the two in step when a parameter is added.
            return Context.Default.Calendars_GetReleaseTargetDatesAsync(Start_Date, End_Date, Application_Id, Environment_Id, Pipeline_Name, PipelineStage_Name);
        }
    }
}
