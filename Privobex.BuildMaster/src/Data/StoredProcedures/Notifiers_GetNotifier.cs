using Privobex.Data;

namespace Privobex.BuildMaster.Data.StoredProcedures;

/// <summary>
/// Runs Notifiers_GetNotifier by name: the notifier.
/// </summary>
public sealed class Notifiers_GetNotifier(int? Notifier_Id) : StoredProcedure("Notifiers_GetNotifier", Arg.Int("@Notifier_Id", Notifier_Id))
{
    public new Notifiers_GetNotifier_Output Execute() => this.ReadSets(r => new Notifiers_GetNotifier_Output
    {
        Notifiers = DatabaseContext.ReadAndAdvance<Tables.Notifiers>(r)
    });

    public sealed class Notifiers_GetNotifier_Output
    {
        public IList<Tables.Notifiers> Notifiers { get; init; }
    }
}
