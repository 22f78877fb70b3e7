/*
 * Plain holder for a group approval's name, description and count, with no behavior of its own.
 */
using Privobex.BuildMaster.Extensibility;
using Privobex.Serialization;

namespace Privobex.BuildMaster.Pipelines;

public sealed class GroupApproval
{
    public string? Name { get; set; }

    public string? Description { get; set; }

    public int Count { get; set; }
}
