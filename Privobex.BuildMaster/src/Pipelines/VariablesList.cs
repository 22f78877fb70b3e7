/*
 * Holds a list of named variables, each carrying a single string, a sequence of strings or
 * key/value pairs as chosen by its Type, marked for slim serialization. Setting Variables copies
 * the given items into the existing list and does not swap the list object.
 */
using System.Collections.Generic;
using Privobex.ExecutionEngine;
using Privobex.Serialization;

namespace Privobex.BuildMaster.Pipelines
{
    [SlimSerializable]
    public sealed class VariablesList
    {
        private List<JsonVariable> variables = new List<JsonVariable>();

        public VariablesList()
        {
        }

        [Persistent]
        public IList<JsonVariable> Variables
        {
            get { return this.variables; }
            // Clearing and refilling keeps the same list instance, so a reference taken earlier
            // from the getter sees the new contents; a null value leaves the list empty.
            set
            {
                this.variables.Clear();
                if (value != null)
                    this.variables.AddRange(value);
            }
        }
    }

    /// <summary>
    /// The converter fills only the value member that matches Type, leaving the other two unset.
    /// </summary>
    [SlimSerializable]
    public sealed class JsonVariable
    {
        [Persistent]
        public string Name { get; set; }
        [Persistent]
        public RuntimeValueType Type { get; set; }
        [Persistent]
        public string ScalarValue { get; set; }
        [Persistent]
        public IEnumerable<string> VectorValues { get; set; }
        [Persistent]
        public IEnumerable<MapValue> MapValues { get; set; }
    }

    [SlimSerializable]
    public sealed class MapValue
    {
        [Persistent]
        public string Key { get; set; }
        [Persistent]
        public string Value { get; set; }
    }
}
