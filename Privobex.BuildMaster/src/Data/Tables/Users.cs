namespace Privobex.BuildMaster.Data.Tables;

/// <summary>
/// A row of Users, with the columns its readers use.
/// </summary>
public sealed partial class Users
{
    public string Display_Name { get; set; }
    public string Email_Address { get; set; }
    public byte[] Password_Bytes { get; set; }
    public byte[] Salt_Bytes { get; set; }
    public string User_Name { get; set; }
}
