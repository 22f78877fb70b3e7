namespace Privobex.BuildMaster.Extensibility.Agents.Soap
{
    /// <summary>
    /// Moves an uploaded core update (bin/_tmp) into bin and asks for a restart.
    /// </summary>
    public sealed class CommitCoreUpdateCommand : SoapAgentCommand
    {
        public override object Execute(ISoapAgentWebServiceHost host)
        {
            host.CommitCoreUpdate();
            host.Restart();
            return null;
        }
    }
}
