namespace Privobex.BuildMaster.Extensibility.Agents.Soap
{
    /// <summary>
    /// A command the server sends to a remote agent as persisted-object XML.
    /// </summary>
    public abstract class SoapAgentCommand
    {
        /// <summary>
        /// Runs the command on the agent.
        /// </summary>
        /// <param name="host">The web service running the command.</param>
        /// <returns>A persistent object, or null.</returns>
        public abstract object Execute(ISoapAgentWebServiceHost host);
    }
}
