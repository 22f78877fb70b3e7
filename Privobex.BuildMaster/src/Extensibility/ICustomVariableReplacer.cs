using System.Collections.Generic;

namespace Privobex.BuildMaster.Extensibility
{
    /// <summary>
    /// Implements a provider that is responsible for applying variable replacement of properties in an object
    /// that would otherwise not be visible to BuildMaster.
    /// </summary>
    public interface ICustomVariableReplacer
    {
        /// <summary>
        /// Gets a list of fields to replace variables when the object is instantiated.
        /// </summary>
        /// <param name="instance">The instance of the object that is being created.</param>
        /// <returns>The fields to expand.</returns>
        IEnumerable<VariableExpandingField> GetFieldsToExpand(object instance);
    }
}
