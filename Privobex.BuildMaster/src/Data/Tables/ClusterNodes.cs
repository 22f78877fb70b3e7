namespace Privobex.BuildMaster.Data.Tables;

/// <summary>
/// A row of ClusterNodes, with the columns its readers use.
/// </summary>
public sealed partial class ClusterNodes
{
    public string MessengerEndpointAddress_Text { get; set; }
    public string Node_Configuration { get; set; }
}
