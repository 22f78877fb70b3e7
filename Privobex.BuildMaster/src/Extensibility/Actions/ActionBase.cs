using System.Reflection;
using Privobex.Documentation;
using Privobex.Serialization;

namespace Privobex.BuildMaster.Extensibility.Actions;

/// <summary>
/// An action of a legacy plan: its settings are its persistent properties, stored with the plan as
/// persisted-object XML, and its text is what the plan shows.
/// </summary>
public abstract class ActionBase : IExtensible
{
    /// <summary>
    /// Seconds the action may run; 0 means no limit.
    /// </summary>
    [Persistent]
    public int Timeout { get; set; }

    /// <summary>
    /// The text the plan shows for this action: by default the name and description of its
    /// <see cref="ActionPropertiesAttribute"/>, or its type name when it has none.
    /// </summary>
    public virtual ExtendedRichDescription GetActionDescription()
    {
        var properties = this.GetType().GetCustomAttribute<ActionPropertiesAttribute>();
        return new ExtendedRichDescription(
            new RichDescription(properties?.Name ?? this.GetType().Name),
            new RichDescription(properties?.Description ?? string.Empty)
        );
    }
}
