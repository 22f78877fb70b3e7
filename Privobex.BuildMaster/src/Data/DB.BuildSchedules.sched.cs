using System.Data;
using Privobex.Data;

namespace Privobex.BuildMaster.Data
{
    /// <summary>
    /// Build schedules triggered by a commit or by their URL, deleting a schedule, and the values a
    /// schedule gives the build variables.
    /// </summary>
    public static partial class DB
    {
        public static int? BuildSchedules_CreateOrUpdateSCMTriggered(int? Schedule_Id, string Schedule_Name, int? Application_Id, string SourceControl_Path_Name,
            int? SourceControl_Provider_Id, int? SourceControl_QuietPeriod_Minutes, string ReleaseFilter_ReleaseType_Code, int? ReleaseFilter_Pipeline_Id,
            string ReleaseFilter_Release_Number, YNIndicator? Active_Indicator)
            => Context.Default.BuildSchedules_CreateOrUpdateSCMTriggered(Schedule_Id, Schedule_Name, Application_Id, SourceControl_Path_Name, SourceControl_Provider_Id,
                SourceControl_QuietPeriod_Minutes, ReleaseFilter_ReleaseType_Code, ReleaseFilter_Pipeline_Id, ReleaseFilter_Release_Number, Active_Indicator);
        public static int? BuildSchedules_CreateOrUpdateURLTriggered(int? BuildSchedule_Id, string BuildSchedule_Name, int? Application_Id, string Url_AllowedIP_CSV,
            string Url_Username_Text, string Url_Password_Text, string ReleaseReference_Text, int? Pipeline_Id, string ReleaseNumber_Number,
            string BuildImporter_Configuration_Xml, bool? BuildSchedule_Active_Indicator)
            => Context.Default.BuildSchedules_CreateOrUpdateURLTriggered(BuildSchedule_Id, BuildSchedule_Name, Application_Id, Url_AllowedIP_CSV, Url_Username_Text,
                Url_Password_Text, ReleaseReference_Text, Pipeline_Id, ReleaseNumber_Number, BuildImporter_Configuration_Xml, BuildSchedule_Active_Indicator);
        public static void BuildSchedules_DeleteBuildSchedule(int? BuildSchedule_Id) => Context.Default.BuildSchedules_DeleteBuildSchedule(BuildSchedule_Id);
        public static void BuildSchedules_SetVariableDefinition(int? BuildSchedule_Id, int? VariableDeclaration_Id, string Value_Text)
            => Context.Default.BuildSchedules_SetVariableDefinition(BuildSchedule_Id, VariableDeclaration_Id, Value_Text);

        public sealed partial class Context
        {
            /// <summary>Creates the schedule (Schedule_Id null) or updates it, and returns its id.</summary>
            public int? BuildSchedules_CreateOrUpdateSCMTriggered(int? Schedule_Id, string Schedule_Name, int? Application_Id, string SourceControl_Path_Name,
                int? SourceControl_Provider_Id, int? SourceControl_QuietPeriod_Minutes, string ReleaseFilter_ReleaseType_Code, int? ReleaseFilter_Pipeline_Id,
                string ReleaseFilter_Release_Number, YNIndicator? Active_Indicator)
                => this.ExecuteScalar<int?>(
                    "BuildSchedules_CreateOrUpdateSCMTriggered",
                    [
                        new("@Schedule_Id", DbType.Int32, -1, ParameterDirection.InputOutput, Schedule_Id),
                        new("@Schedule_Name", DbType.String, 100, ParameterDirection.Input, Schedule_Name),
                        new("@Application_Id", DbType.Int32, -1, ParameterDirection.Input, Application_Id),
                        new("@SourceControl_Path_Name", DbType.String, -1, ParameterDirection.Input, SourceControl_Path_Name),
                        new("@SourceControl_Provider_Id", DbType.Int32, -1, ParameterDirection.Input, SourceControl_Provider_Id),
                        new("@SourceControl_QuietPeriod_Minutes", DbType.Int32, -1, ParameterDirection.Input, SourceControl_QuietPeriod_Minutes),
                        new("@ReleaseFilter_ReleaseType_Code", DbType.AnsiString, 1, ParameterDirection.Input, ReleaseFilter_ReleaseType_Code),
                        new("@ReleaseFilter_Pipeline_Id", DbType.Int32, -1, ParameterDirection.Input, ReleaseFilter_Pipeline_Id),
                        new("@ReleaseFilter_Release_Number", DbType.String, 50, ParameterDirection.Input, ReleaseFilter_Release_Number),
                        new("@Active_Indicator", DbType.AnsiStringFixedLength, 1, ParameterDirection.Input, Active_Indicator)
                    ],
                    0
                );

            /// <summary>Creates the schedule (BuildSchedule_Id null) or updates it, and returns its id.</summary>
            public int? BuildSchedules_CreateOrUpdateURLTriggered(int? BuildSchedule_Id, string BuildSchedule_Name, int? Application_Id, string Url_AllowedIP_CSV,
                string Url_Username_Text, string Url_Password_Text, string ReleaseReference_Text, int? Pipeline_Id, string ReleaseNumber_Number,
                string BuildImporter_Configuration_Xml, bool? BuildSchedule_Active_Indicator)
                => this.ExecuteScalar<int?>(
                    "BuildSchedules_CreateOrUpdateURLTriggered",
                    [
                        new("@Schedule_Id", DbType.Int32, -1, ParameterDirection.InputOutput, BuildSchedule_Id),
                        new("@Schedule_Name", DbType.String, 100, ParameterDirection.Input, BuildSchedule_Name),
                        new("@Application_Id", DbType.Int32, -1, ParameterDirection.Input, Application_Id),
                        new("@Url_AllowedIP_CSV", DbType.String, -1, ParameterDirection.Input, Url_AllowedIP_CSV),
                        new("@Url_Username_Text", DbType.String, -1, ParameterDirection.Input, Url_Username_Text),
                        new("@Url_Password_Text", DbType.String, -1, ParameterDirection.Input, Url_Password_Text),
                        new("@ReleaseFilter_ReleaseType_Code", DbType.AnsiString, 1, ParameterDirection.Input, ReleaseReference_Text),
                        new("@ReleaseFilter_Pipeline_Id", DbType.Int32, -1, ParameterDirection.Input, Pipeline_Id),
                        new("@ReleaseFilter_Release_Number", DbType.String, 50, ParameterDirection.Input, ReleaseNumber_Number),
                        new("@BuildImporter_Configuration", DbType.Xml, -1, ParameterDirection.Input, BuildImporter_Configuration_Xml),
                        new("@Active_Indicator", DbType.AnsiStringFixedLength, 1, ParameterDirection.Input, BuildSchedule_Active_Indicator)
                    ],
                    0
                );

            public void BuildSchedules_DeleteBuildSchedule(int? BuildSchedule_Id)
                => this.ExecuteNonQuery("BuildSchedules_DeleteBuildSchedule", [new("@BuildSchedule_Id", DbType.Int32, -1, ParameterDirection.Input, BuildSchedule_Id)]);

            /// <summary>Sets the value the schedule gives the declared variable; null removes it.</summary>
            public void BuildSchedules_SetVariableDefinition(int? BuildSchedule_Id, int? VariableDeclaration_Id, string Value_Text)
                => this.ExecuteNonQuery(
                    "BuildSchedules_SetVariableDefinition",
                    [
                        new("@BuildSchedule_Id", DbType.Int32, -1, ParameterDirection.Input, BuildSchedule_Id),
                        new("@VariableDeclaration_Id", DbType.Int32, -1, ParameterDirection.Input, VariableDeclaration_Id),
                        new("@Value_Text", DbType.String, -1, ParameterDirection.Input, Value_Text)
                    ]
                );
        }
    }
}
