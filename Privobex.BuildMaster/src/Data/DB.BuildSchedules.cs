using System.Data;
using System.Linq;
using Privobex.Data;

namespace Privobex.BuildMaster.Data
{
    /// <summary>
    /// Build schedules: the recurring schedule the web application saves, and the list the scheduled
    /// build dispatcher reads.
    /// </summary>
    public static partial class DB
    {
        public static int? BuildSchedules_CreateOrUpdateRecurring(int? Schedule_Id, string Schedule_Name, int? Application_Id, int? StartTime_Minutes, int? EndTime_Minutes,
            int? DailyInterval_Minutes, string Recurrence_Type, int? RecurrenceFrequency_Value, string RecurrenceWeeklyDay_Mask, int? RecurrenceMonthlyDay_Value,
            int? RecurrenceMonthlyRelativityDay_Value, string RecurrenceMonthlyRelativityDay_Type, string RecurrenceMonthlyRelativityWeek_Type,
            int? RecurrenceMonthlyRelativityWeekDay_Value, string ReleaseFilter_ReleaseType_Code, int? ReleaseFilter_Pipeline_Id, string ReleaseFilter_Release_Number,
            string BuildImporter_Configuration, YNIndicator? Active_Indicator)
            => Context.Default.BuildSchedules_CreateOrUpdateRecurring(Schedule_Id, Schedule_Name, Application_Id, StartTime_Minutes, EndTime_Minutes, DailyInterval_Minutes,
                Recurrence_Type, RecurrenceFrequency_Value, RecurrenceWeeklyDay_Mask, RecurrenceMonthlyDay_Value, RecurrenceMonthlyRelativityDay_Value,
                RecurrenceMonthlyRelativityDay_Type, RecurrenceMonthlyRelativityWeek_Type, RecurrenceMonthlyRelativityWeekDay_Value, ReleaseFilter_ReleaseType_Code,
                ReleaseFilter_Pipeline_Id, ReleaseFilter_Release_Number, BuildImporter_Configuration, Active_Indicator);

        public sealed partial class Context
        {
            /// <summary>Creates the schedule (Schedule_Id null) or updates it, and returns its id.</summary>
            public int? BuildSchedules_CreateOrUpdateRecurring(int? Schedule_Id, string Schedule_Name, int? Application_Id, int? StartTime_Minutes, int? EndTime_Minutes,
                int? DailyInterval_Minutes, string Recurrence_Type, int? RecurrenceFrequency_Value, string RecurrenceWeeklyDay_Mask, int? RecurrenceMonthlyDay_Value,
                int? RecurrenceMonthlyRelativityDay_Value, string RecurrenceMonthlyRelativityDay_Type, string RecurrenceMonthlyRelativityWeek_Type,
                int? RecurrenceMonthlyRelativityWeekDay_Value, string ReleaseFilter_ReleaseType_Code, int? ReleaseFilter_Pipeline_Id, string ReleaseFilter_Release_Number,
                string BuildImporter_Configuration, YNIndicator? Active_Indicator)
                => this.ExecuteScalar<int?>(
                    "BuildSchedules_CreateOrUpdateRecurring",
                    [
                        new("@Schedule_Id", DbType.Int32, -1, ParameterDirection.InputOutput, Schedule_Id),
                        new("@Schedule_Name", DbType.String, 100, ParameterDirection.Input, Schedule_Name),
                        new("@Application_Id", DbType.Int32, -1, ParameterDirection.Input, Application_Id),
                        new("@StartTime_Minutes", DbType.Int32, -1, ParameterDirection.Input, StartTime_Minutes),
                        new("@EndTime_Minutes", DbType.Int32, -1, ParameterDirection.Input, EndTime_Minutes),
                        new("@DailyInterval_Minutes", DbType.Int32, -1, ParameterDirection.Input, DailyInterval_Minutes),
                        new("@Recurrence_Type", DbType.AnsiString, 20, ParameterDirection.Input, Recurrence_Type),
                        new("@RecurrenceFrequency_Value", DbType.Int32, -1, ParameterDirection.Input, RecurrenceFrequency_Value),
                        new("@RecurrenceWeeklyDay_Mask", DbType.AnsiString, 7, ParameterDirection.Input, RecurrenceWeeklyDay_Mask),
                        new("@RecurrenceMonthlyDay_Value", DbType.Int32, -1, ParameterDirection.Input, RecurrenceMonthlyDay_Value),
                        new("@RecurrenceMonthlyRelativityDay_Value", DbType.Int32, -1, ParameterDirection.Input, RecurrenceMonthlyRelativityDay_Value),
                        new("@RecurrenceMonthlyRelativityDay_Type", DbType.AnsiString, 20, ParameterDirection.Input, RecurrenceMonthlyRelativityDay_Type),
                        new("@RecurrenceMonthlyRelativityWeek_Type", DbType.AnsiString, 20, ParameterDirection.Input, RecurrenceMonthlyRelativityWeek_Type),
                        new("@RecurrenceMonthlyRelativityWeekDay_Value", DbType.Int32, -1, ParameterDirection.Input, RecurrenceMonthlyRelativityWeekDay_Value),
                        new("@ReleaseFilter_ReleaseType_Code", DbType.AnsiString, 1, ParameterDirection.Input, ReleaseFilter_ReleaseType_Code),
                        new("@ReleaseFilter_Pipeline_Id", DbType.Int32, -1, ParameterDirection.Input, ReleaseFilter_Pipeline_Id),
                        new("@ReleaseFilter_Release_Number", DbType.String, 50, ParameterDirection.Input, ReleaseFilter_Release_Number),
                        new("@BuildImporter_Configuration", DbType.Xml, -1, ParameterDirection.Input, BuildImporter_Configuration),
                        new("@Active_Indicator", DbType.AnsiStringFixedLength, 1, ParameterDirection.Input, Active_Indicator)
                    ],
                    0
                );

            /// <summary>The schedules of the application (or of all applications), of the type given (or of all types).</summary>
            public IEnumerable<Tables.BuildSchedules_Extended> BuildSchedules_GetBuildSchedules(int? Application_Id, string Schedule_Type)
                => this.EnumerateTable<Tables.BuildSchedules_Extended>(
                    "BuildSchedules_GetBuildSchedules",
                    [
                        new("@Application_Id", DbType.Int32, -1, ParameterDirection.Input, Application_Id),
                        new("@Schedule_Type", DbType.AnsiString, 20, ParameterDirection.Input, Schedule_Type)
                    ]
                );
        }
    }
}
