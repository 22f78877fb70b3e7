/*
 * Runs a persisted legacy event listener: its configuration XML goes to the BuildMaster
 * namespace's Execute-BuildMasterEventListener action, and the description comes from the
 * deserialized legacy object.
 */
using System.Diagnostics.CodeAnalysis;
using Privobex.BuildMaster.Extensibility.EventListeners;
using Privobex.Documentation;
using Privobex.ExecutionEngine;
using Privobex.Serialization;

namespace Privobex.BuildMaster.Pipelines.Events
{
  [Undisclosed]
  public sealed class RunLegacyEventListener : RunStatementEventListener
  {
    public string PersistedConfigurationXml { [return: NotNull] get; set; }

    public override Statement ToStatement() => new ActionStatement(new QualifiedName("Execute-BuildMasterEventListener", "BuildMaster"), new Dictionary<string, string>()
    {
      {
        nameof (PersistedConfigurationXml),
        this.PersistedConfigurationXml
      }
    });

    /// <summary>
    /// Each call deserializes the XML again, so bad XML surfaces whenever the description is asked
    /// for, and not only at run time.
    /// </summary>
    public override ExtendedRichDescription GetDescription() => new ExtendedRichDescription(Persistence.DeserializeFromPersistedObjectXml<Privobex.BuildMaster.Extensibility.EventListeners.EventListenerBase>(this.PersistedConfigurationXml, true).GetCustomDescription());
  }
}
