namespace Privobex.BuildMaster.Extensibility.Agents.Soap
{
    /// <summary>
    /// The web service a remote agent exposes to the server.
    /// </summary>
    public interface ISoapAgentWebService
    {
        /// <summary>
        /// Runs a persisted <see cref="SoapAgentCommand"/> and returns its result.
        /// </summary>
        /// <param name="commandXml">The command, as persisted-object XML.</param>
        CommandResult ExecuteAgentCommand(string commandXml);
    }
}
