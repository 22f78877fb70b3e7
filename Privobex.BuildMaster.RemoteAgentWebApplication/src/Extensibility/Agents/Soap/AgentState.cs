using Privobex.Serialization;

namespace Privobex.BuildMaster.Extensibility.Agents.Soap
{
    /// <summary>
    /// What <see cref="GetAgentStateCommand"/> answers.
    /// </summary>
    public sealed class AgentState
    {
        [Persistent]
        public string Platform { get; set; }
        [Persistent]
        public string BinPath { get; set; }
        [Persistent]
        public string BaseWorkingDirectory { get; set; }
        [Persistent]
        public bool IsLocked { get; set; }
    }
}
