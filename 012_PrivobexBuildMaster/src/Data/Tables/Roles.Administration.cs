namespace Privobex.BuildMaster.Data.Tables;

public sealed partial class Roles
{
    public string Role_Description { get; set; }
}
