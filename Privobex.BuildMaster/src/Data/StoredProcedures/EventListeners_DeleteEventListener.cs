namespace Privobex.BuildMaster.Data.StoredProcedures;

/// <summary>
/// Runs EventListeners_DeleteEventListener through <see cref="DB.EventListeners_DeleteEventListener"/>.
/// </summary>
public sealed class EventListeners_DeleteEventListener(int? EventListener_Id)
{
    public void Execute() => DB.EventListeners_DeleteEventListener(EventListener_Id);
    public void ExecuteNonQuery() => DB.EventListeners_DeleteEventListener(EventListener_Id);
}
