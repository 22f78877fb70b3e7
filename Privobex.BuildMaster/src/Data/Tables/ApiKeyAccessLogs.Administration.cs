namespace Privobex.BuildMaster.Data.Tables;

public sealed partial class ApiKeyAccessLogs
{
    public string Request_Method { get; set; }
    public string Request_Ip_Address { get; set; }
    public byte[] Request_Body { get; set; }
    public byte[] Response_Body { get; set; }
}
