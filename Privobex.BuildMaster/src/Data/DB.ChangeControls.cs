using System.Data;
using System.Linq;
using Privobex.Data;

namespace Privobex.BuildMaster.Data
{
    /// <summary>
    /// The change controls of the older application pages: a release's task that a responsible principal
    /// performs in each of its environments.
    /// </summary>
    public static partial class DB
    {
        public static Outputs.ChangeControls_GetChangeControl ChangeControls_GetChangeControl(int? ChangeControl_Id) => Context.Default.ChangeControls_GetChangeControl(ChangeControl_Id);
        public static Outputs.ChangeControls_GetChangeControls ChangeControls_GetChangeControls(int? Application_Id, string Release_Number, YNIndicator? Active_Indicator, string Principal_Name)
            => new Outputs.ChangeControls_GetChangeControls { ChangeControls_Extended = Context.Default.ChangeControls_GetChangeControls(Application_Id, Release_Number, Active_Indicator, Principal_Name).ToList() };
        public static IList<Tables.ChangeControlPerformances_Extended> ChangeControls_GetChangeControlPerformances(int? Application_Id, int? ChangeControl_Id, int? Environment_Id, YNIndicator? LatestOnly_Indicator, string Release_Number, int? Performance_Count)
            => Context.Default.ChangeControls_GetChangeControlPerformances(Application_Id, ChangeControl_Id, Environment_Id, LatestOnly_Indicator, Release_Number, Performance_Count).ToList();
        public static int? ChangeControls_CreateOrUpdateChangeControl(int? ChangeControl_Id, string ChangeControl_Name, int? Application_Id, string Release_Number, string Group_Name, string Description_Text, string Principal_Name, string PrincipalType_Code, string PerformanceType_Code, YNIndicator? Active_Indicator, string Environment_Ids_Csv)
            => Context.Default.ChangeControls_CreateOrUpdateChangeControl(ChangeControl_Id, ChangeControl_Name, Application_Id, Release_Number, Group_Name, Description_Text, Principal_Name, PrincipalType_Code, PerformanceType_Code, Active_Indicator, Environment_Ids_Csv);
        public static void ChangeControls_DeleteChangeControl(int? ChangeControl_Id) => Context.Default.ChangeControls_DeleteChangeControl(ChangeControl_Id);
        public static void ChangeControls_PerformChangeControl(int? ChangeControl_Id, int? Environment_Id, string Notes_Text) => Context.Default.ChangeControls_PerformChangeControl(ChangeControl_Id, Environment_Id, Notes_Text);

        public static partial class Outputs
        {
            /// <summary>The change control (no row when there is none), then its environments.</summary>
            public sealed class ChangeControls_GetChangeControl
            {
                public required IList<Tables.ChangeControls_Extended> ChangeControls_Extended { get; init; }
                public required IList<Tables.ChangeControlEnvironments_Extended> ChangeControlEnvironments_Extended { get; init; }
            }

            public sealed class ChangeControls_GetChangeControls
            {
                public required IList<Tables.ChangeControls_Extended> ChangeControls_Extended { get; init; }
            }
        }

        public sealed partial class Context
        {
            public Outputs.ChangeControls_GetChangeControl ChangeControls_GetChangeControl(int? ChangeControl_Id)
            {
                var args = ArgFactory.ChangeControls_GetChangeControl(ChangeControl_Id);
                using (var rdr = this.Execute("ChangeControls_GetChangeControl", args, DatabaseCommandReturnType.MultipleResultSets))
                {
                    var tableChangeControls_Extended = DatabaseContext.ReadAndAdvance<Tables.ChangeControls_Extended>(rdr);
                    var tableChangeControlEnvironments_Extended = DatabaseContext.ReadAndAdvance<Tables.ChangeControlEnvironments_Extended>(rdr);
                    return new Outputs.ChangeControls_GetChangeControl
                    {
                        ChangeControls_Extended = tableChangeControls_Extended,
                        ChangeControlEnvironments_Extended = tableChangeControlEnvironments_Extended
                    };
                }
            }

            public IEnumerable<Tables.ChangeControls_Extended> ChangeControls_GetChangeControls(int? Application_Id, string Release_Number, YNIndicator? Active_Indicator, string Principal_Name)
                => this.EnumerateTable<Tables.ChangeControls_Extended>("ChangeControls_GetChangeControls", ArgFactory.ChangeControls_GetChangeControls(Application_Id, Release_Number, Active_Indicator, Principal_Name));

            public IEnumerable<Tables.ChangeControlPerformances_Extended> ChangeControls_GetChangeControlPerformances(int? Application_Id, int? ChangeControl_Id, int? Environment_Id, YNIndicator? LatestOnly_Indicator, string Release_Number, int? Performance_Count)
                => this.EnumerateTable<Tables.ChangeControlPerformances_Extended>("ChangeControls_GetChangeControlPerformances", ArgFactory.ChangeControls_GetChangeControlPerformances(Application_Id, ChangeControl_Id, Environment_Id, LatestOnly_Indicator, Release_Number, Performance_Count));

            /// <summary>Returns the id of the change control created or updated.</summary>
            public int? ChangeControls_CreateOrUpdateChangeControl(int? ChangeControl_Id, string ChangeControl_Name, int? Application_Id, string Release_Number, string Group_Name, string Description_Text, string Principal_Name, string PrincipalType_Code, string PerformanceType_Code, YNIndicator? Active_Indicator, string Environment_Ids_Csv)
                => this.ExecuteScalar<int?>("ChangeControls_CreateOrUpdateChangeControl", ArgFactory.ChangeControls_CreateOrUpdateChangeControl(ChangeControl_Id, ChangeControl_Name, Application_Id, Release_Number, Group_Name, Description_Text, Principal_Name, PrincipalType_Code, PerformanceType_Code, Active_Indicator, Environment_Ids_Csv), 0);

            public void ChangeControls_DeleteChangeControl(int? ChangeControl_Id)
                => this.ExecuteNonQuery("ChangeControls_DeleteChangeControl", ArgFactory.ChangeControls_DeleteChangeControl(ChangeControl_Id));

            public void ChangeControls_PerformChangeControl(int? ChangeControl_Id, int? Environment_Id, string Notes_Text)
                => this.ExecuteNonQuery("ChangeControls_PerformChangeControl", ArgFactory.ChangeControls_PerformChangeControl(ChangeControl_Id, Environment_Id, Notes_Text));

            private static partial class ArgFactory
            {
                public static GenericDbParameter[] ChangeControls_GetChangeControl(int? ChangeControl_Id) =>
                [
                    new GenericDbParameter("@ChangeControl_Id", DbType.Int32, -1, ParameterDirection.Input, ChangeControl_Id)
                ];

                public static GenericDbParameter[] ChangeControls_GetChangeControls(int? Application_Id, string Release_Number, YNIndicator? Active_Indicator, string Principal_Name) =>
                [
                    new GenericDbParameter("@Application_Id", DbType.Int32, -1, ParameterDirection.Input, Application_Id),
                    new GenericDbParameter("@Release_Number", DbType.AnsiString, 20, ParameterDirection.Input, Release_Number),
                    new GenericDbParameter("@Active_Indicator", DbType.AnsiStringFixedLength, 1, ParameterDirection.Input, Active_Indicator),
                    new GenericDbParameter("@Principal_Name", DbType.String, 100, ParameterDirection.Input, Principal_Name)
                ];

                public static GenericDbParameter[] ChangeControls_GetChangeControlPerformances(int? Application_Id, int? ChangeControl_Id, int? Environment_Id, YNIndicator? LatestOnly_Indicator, string Release_Number, int? Performance_Count) =>
                [
                    new GenericDbParameter("@Application_Id", DbType.Int32, -1, ParameterDirection.Input, Application_Id),
                    new GenericDbParameter("@ChangeControl_Id", DbType.Int32, -1, ParameterDirection.Input, ChangeControl_Id),
                    new GenericDbParameter("@Environment_Id", DbType.Int32, -1, ParameterDirection.Input, Environment_Id),
                    new GenericDbParameter("@LatestOnly_Indicator", DbType.AnsiStringFixedLength, 1, ParameterDirection.Input, LatestOnly_Indicator),
                    new GenericDbParameter("@Release_Number", DbType.AnsiString, 20, ParameterDirection.Input, Release_Number),
                    new GenericDbParameter("@Performance_Count", DbType.Int32, -1, ParameterDirection.Input, Performance_Count)
                ];

                public static GenericDbParameter[] ChangeControls_CreateOrUpdateChangeControl(int? ChangeControl_Id, string ChangeControl_Name, int? Application_Id, string Release_Number, string Group_Name, string Description_Text, string Principal_Name, string PrincipalType_Code, string PerformanceType_Code, YNIndicator? Active_Indicator, string Environment_Ids_Csv) =>
                [
                    new GenericDbParameter("@ChangeControl_Id", DbType.Int32, -1, ParameterDirection.InputOutput, ChangeControl_Id),
                    new GenericDbParameter("@ChangeControl_Name", DbType.String, 50, ParameterDirection.Input, ChangeControl_Name),
                    new GenericDbParameter("@Application_Id", DbType.Int32, -1, ParameterDirection.Input, Application_Id),
                    new GenericDbParameter("@Release_Number", DbType.AnsiString, 20, ParameterDirection.Input, Release_Number),
                    new GenericDbParameter("@Group_Name", DbType.String, 50, ParameterDirection.Input, Group_Name),
                    new GenericDbParameter("@Description_Text", DbType.String, -1, ParameterDirection.Input, Description_Text),
                    new GenericDbParameter("@Principal_Name", DbType.String, 100, ParameterDirection.Input, Principal_Name),
                    new GenericDbParameter("@PrincipalType_Code", DbType.AnsiStringFixedLength, 1, ParameterDirection.Input, PrincipalType_Code),
                    new GenericDbParameter("@PerformanceType_Code", DbType.AnsiStringFixedLength, 1, ParameterDirection.Input, PerformanceType_Code),
                    new GenericDbParameter("@Active_Indicator", DbType.AnsiStringFixedLength, 1, ParameterDirection.Input, Active_Indicator),
                    new GenericDbParameter("@Environment_Ids_Csv", DbType.AnsiString, -1, ParameterDirection.Input, Environment_Ids_Csv)
                ];

                public static GenericDbParameter[] ChangeControls_DeleteChangeControl(int? ChangeControl_Id) =>
                [
                    new GenericDbParameter("@ChangeControl_Id", DbType.Int32, -1, ParameterDirection.Input, ChangeControl_Id)
                ];

                public static GenericDbParameter[] ChangeControls_PerformChangeControl(int? ChangeControl_Id, int? Environment_Id, string Notes_Text) =>
                [
                    new GenericDbParameter("@ChangeControl_Id", DbType.Int32, -1, ParameterDirection.Input, ChangeControl_Id),
                    new GenericDbParameter("@Environment_Id", DbType.Int32, -1, ParameterDirection.Input, Environment_Id),
                    new GenericDbParameter("@Notes_Text", DbType.String, -1, ParameterDirection.Input, Notes_Text)
                ];
            }
        }
    }
}
