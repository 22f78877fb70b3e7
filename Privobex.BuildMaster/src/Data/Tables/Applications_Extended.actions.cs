namespace Privobex.BuildMaster.Data.Tables;

public sealed partial class Applications_Extended
{
    /// <summary>
    /// The variable syntaxes the application's plans are evaluated with: both the newer and the legacy
    /// one, since an application no longer chooses (<see cref="Domains.VariableSupportCodes"/>).
    /// </summary>
    public string VariableSupport_Code => Domains.VariableSupportCodes.All;
}
