using System.Data;
using System.Linq;
using Privobex.Data;

namespace Privobex.BuildMaster.Data
{
    /// <summary>
    /// The plans (deployment plans and modules) the plan pages create, rename and edit.
    /// </summary>
    public static partial class DB
    {
        public static Tables.Plans_Extended Plans_GetPlan(int? Plan_Id) => Context.Default.Plans_GetPlan(Plan_Id).FirstOrDefault();
        public static int? Plans_CreatePlan(string Plan_Name, int? Application_Id, int? Environment_Id = null, string PlanType_Code = null, byte[] Plan_Bytes = null)
            => Context.Default.Plans_CreatePlan(Plan_Name, Application_Id, Environment_Id, PlanType_Code, Plan_Bytes);
        public static void Plans_UpdatePlan(int? Plan_Id, string Plan_Name, byte[] Plan_Bytes, int? Environment_Id)
            => Context.Default.Plans_UpdatePlan(Plan_Id, Plan_Name, Plan_Bytes, Environment_Id);

        /// <summary>
        /// Renames the plan or changes its bytes and keeps the environment it has.
        /// </summary>
        public static void Plans_UpdatePlan(int? Plan_Id, string Plan_Name, byte[] Plan_Bytes)
            => Plans_UpdatePlan(Plan_Id, Plan_Name, Plan_Bytes, Plans_GetPlan(Plan_Id)?.Environment_Id);

        public sealed partial class Context
        {
            public IEnumerable<Tables.Plans_Extended> Plans_GetPlan(int? Plan_Id)
                => this.EnumerateTable<Tables.Plans_Extended>("Plans_GetPlan", ArgFactory.Plans_GetPlan(Plan_Id));

            public int? Plans_CreatePlan(string Plan_Name, int? Application_Id, int? Environment_Id, string PlanType_Code, byte[] Plan_Bytes, int? Plan_Id = null)
                => this.ExecuteScalar<int?>("Plans_CreatePlan", ArgFactory.Plans_CreatePlan(Plan_Name, Application_Id, Environment_Id, PlanType_Code, Plan_Bytes, Plan_Id), 5);

            public void Plans_UpdatePlan(int? Plan_Id, string Plan_Name, byte[] Plan_Bytes, int? Environment_Id)
                => this.ExecuteNonQuery("Plans_UpdatePlan", ArgFactory.Plans_UpdatePlan(Plan_Id, Plan_Name, Plan_Bytes, Environment_Id));

            private static partial class ArgFactory
            {
                public static GenericDbParameter[] Plans_GetPlan(int? Plan_Id) =>
                [
                    new GenericDbParameter("@Plan_Id", DbType.Int32, -1, ParameterDirection.Input, Plan_Id)
                ];

                public static GenericDbParameter[] Plans_CreatePlan(string Plan_Name, int? Application_Id, int? Environment_Id, string PlanType_Code, byte[] Plan_Bytes, int? Plan_Id) =>
                [
                    new GenericDbParameter("@Plan_Name", DbType.AnsiString, 255, ParameterDirection.Input, Plan_Name),
                    new GenericDbParameter("@Application_Id", DbType.Int32, -1, ParameterDirection.Input, Application_Id),
                    new GenericDbParameter("@Environment_Id", DbType.Int32, -1, ParameterDirection.Input, Environment_Id),
                    new GenericDbParameter("@PlanType_Code", DbType.AnsiStringFixedLength, 1, ParameterDirection.Input, PlanType_Code),
                    new GenericDbParameter("@Plan_Bytes", DbType.Binary, -1, ParameterDirection.Input, Plan_Bytes),
                    new GenericDbParameter("@Plan_Id", DbType.Int32, -1, ParameterDirection.InputOutput, Plan_Id)
                ];

                public static GenericDbParameter[] Plans_UpdatePlan(int? Plan_Id, string Plan_Name, byte[] Plan_Bytes, int? Environment_Id) =>
                [
                    new GenericDbParameter("@Plan_Id", DbType.Int32, -1, ParameterDirection.Input, Plan_Id),
                    new GenericDbParameter("@Plan_Name", DbType.AnsiString, 255, ParameterDirection.Input, Plan_Name),
                    new GenericDbParameter("@Plan_Bytes", DbType.Binary, -1, ParameterDirection.Input, Plan_Bytes),
                    new GenericDbParameter("@Environment_Id", DbType.Int32, -1, ParameterDirection.Input, Environment_Id)
                ];
            }
        }
    }
}
