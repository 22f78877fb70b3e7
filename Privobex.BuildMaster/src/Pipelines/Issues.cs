/*
 * Holds issue requirements: whether issues must be closed, and a list of statuses. Statuses always
 * returns the same list, and assigning to it copies the given items into that list; assigning null
 * just empties it.
 */
using System.Collections.Generic;
using Privobex.BuildMaster.Extensibility;
using Privobex.BuildMaster.Extensibility.Configurers;
using Privobex.ExecutionEngine.Executer;
using Privobex.Serialization;
using Newtonsoft.Json;

namespace Privobex.BuildMaster.Pipelines;

public sealed class Issues
{
    public bool Closed { get; set; }

    public IList<string> Statuses
    {
        get => this.statuses;
        set
        {
            this.statuses.Clear();
            if (value != null)
                this.statuses.AddRange(value);
        }
    }

    private readonly List<string> statuses = [];
}
