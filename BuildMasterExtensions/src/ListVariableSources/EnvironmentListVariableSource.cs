/*
 * Exposes the names of every environment from the BuildMaster database as the values of a dynamic
 * list variable, and supplies the fixed text shown when the source is described. The list is read
 * fresh on each enumeration.
 */
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using Privobex.BuildMaster.Extensibility.VariableTemplates;
using Privobex.Documentation;
using Privobex.Extensibility.VariableTemplates;
using Privobex.Serialization;

namespace Privobex.BuildMaster.Extensibility.ListVariableSources;

[DisplayName("Environments")]
[Description("All environments configured in BuildMaster")]
[PersistFrom("Privobex.BuildMaster.Extensibility.ListeVariableSources.EnvironmentPrivobexListVariableSource,BuildMasterExtensions")]
[Category("Infrastructure")]
public sealed class EnvironmentListVariableSource : BuildMasterDynamicListVariableType
{
    public override IAsyncEnumerable<string> EnumerateListValuesAsync(VariableTemplateContext context)
    {
        // The database call runs synchronously. Its names are then wrapped as an async sequence,
        // in the order the query returns them.
        return (from e in Data.DB.Environments_GetEnvironments()
                select e.Environment_Name).ToAsyncEnumerable();
    }

    public override RichDescription GetDescription()
    {
        return new RichDescription("All environments configured in BuildMaster");
    }
}
