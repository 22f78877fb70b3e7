namespace Privobex.BuildMaster.Extensibility.Notifiers.Triggers;

/// <summary>
/// Marks a notifier as a trigger: one of the system's (no owning user), offered on the triggers
/// pages rather than among a user's notifiers.
/// </summary>
public interface ITrigger
{
}
