using Privobex.Serialization;

namespace Privobex.BuildMaster.Extensibility.Agents.Soap
{
    /// <summary>
    /// Locks the agent for an update, or unlocks it.
    /// </summary>
    public sealed class LockAgentCommand : SoapAgentCommand
    {
        [Persistent]
        public bool Locked { get; set; }

        public override object Execute(ISoapAgentWebServiceHost host)
        {
            if (this.Locked)
                host.Lock();
            else
                host.Unlock();

            return null;
        }
    }
}
