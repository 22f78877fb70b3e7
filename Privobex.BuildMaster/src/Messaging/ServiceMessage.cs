/*
 * An abstract base with no members, marked SlimSerializable, for the message classes.
 */
using Privobex.Serialization;

namespace Privobex.BuildMaster.Messaging;

[SlimSerializable]
public abstract class ServiceMessage
{
}
