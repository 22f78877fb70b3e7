using Privobex.Data;

namespace Privobex.BuildMaster.Data.Tables;

/// <summary>
/// A row of NodeMessages, with the columns its readers use.
/// </summary>
public sealed partial class NodeMessages
{
    public DateTime Created_Date { get; set; }
    public byte[] Message_Bytes { get; set; }
    public int NodeMessage_Id { get; set; }
    public YNIndicator ResponseExpected_Indicator { get; set; }
    public int? ResponseTo_NodeMessage_Id { get; set; }
    public int? Source_ClusterNode_Id { get; set; }
}
