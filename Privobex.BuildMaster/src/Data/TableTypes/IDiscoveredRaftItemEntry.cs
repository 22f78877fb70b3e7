using Privobex.Data;

namespace Privobex.BuildMaster.Data.TableTypes;

/// <summary>
/// A row of the procedure's table-valued argument; only the columns are declared here.
/// </summary>
public interface IDiscoveredRaftItemEntry : ITableValuedInput
{
    string RaftItemType_Code { get; }
    string RaftItem_Name { get; }
    byte[] Content_Bytes { get; }
    DateTime ModifiedOn_Date { get; }
    string ModifiedBy_User_Name { get; }
}
