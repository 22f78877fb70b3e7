using System;

namespace Privobex.BuildMaster.Data.Tables;

public sealed partial class PlanVersions
{
    public int Plan_Id { get; set; }
    public int PlanVersion_Id { get; set; }
    public byte[] Plan_Bytes { get; set; }
    public string ModifiedBy_User_Name { get; set; }
    public DateTime? ModifiedOn_Date { get; set; }
}
