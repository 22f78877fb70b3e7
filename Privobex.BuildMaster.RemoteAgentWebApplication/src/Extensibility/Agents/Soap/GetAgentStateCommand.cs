namespace Privobex.BuildMaster.Extensibility.Agents.Soap
{
    /// <summary>
    /// Returns the agent's platform, folders and lock state.
    /// </summary>
    public sealed class GetAgentStateCommand : SoapAgentCommand
    {
        public override object Execute(ISoapAgentWebServiceHost host)
        {
            return new AgentState
            {
                Platform = host.GetPlatform(),
                BinPath = host.GetBinPath(),
                BaseWorkingDirectory = host.GetBaseWorkingDirectory(),
                IsLocked = host.IsLocked()
            };
        }
    }
}
