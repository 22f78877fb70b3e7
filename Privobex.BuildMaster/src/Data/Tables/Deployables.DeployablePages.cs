namespace Privobex.BuildMaster.Data.Tables;

public sealed partial class Deployables
{
    /// <summary>The name of the deployable's application (Deployables_Extended), which the deployable pages show.</summary>
    public string Application_Name { get; set; }
}
