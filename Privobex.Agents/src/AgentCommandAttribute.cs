using Privobex.Agents.Commands;

namespace Privobex.Agents;

/// <summary>Gives an <see cref="AgentCommand"/> class its message type code.</summary>
[AttributeUsage(AttributeTargets.Class, Inherited = false)]
public sealed class AgentCommandAttribute : Attribute
{
    public AgentCommandAttribute(AgentCommandType commandType)
    {
        this.CommandType = commandType;
    }

    public AgentCommandType CommandType { get; }
    public int MessageTypeCode => (int)this.CommandType;
}
