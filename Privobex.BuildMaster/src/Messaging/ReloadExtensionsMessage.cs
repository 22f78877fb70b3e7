/*
 * An empty message class; its type is the entire content.
 */
namespace Privobex.BuildMaster.Messaging;

public sealed class ReloadExtensionsMessage : ServiceMessage
{
}
