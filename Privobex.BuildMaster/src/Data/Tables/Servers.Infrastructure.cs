using Privobex.Data;

namespace Privobex.BuildMaster.Data.Tables;

public sealed partial class Servers
{
    public YNIndicator LogServerErrors_Indicator { get; set; }
    public YNIndicator Restricted_Indicator { get; set; }
}
