/*
 * Exposes the name of each server role from DB as the values of a dynamic list variable, with a
 * fixed description and no settings.
 */
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using Privobex.BuildMaster.Data;
using Privobex.BuildMaster.Extensibility.VariableTemplates;
using Privobex.Documentation;
using Privobex.Extensibility.VariableTemplates;
using Privobex.Serialization;

namespace Privobex.BuildMaster.Extensibility.ListVariableSources;

[DisplayName("Server Roles")]
[Description("All server roles configured in BuildMaster")]
[Category("Infrastructure")]
[PersistFrom("Privobex.BuildMaster.Extensibility.ListeVariableSources.ServerRolePrivobexListVariableSource,BuildMasterExtensions")]
public sealed class ServerRoleListVariableSource : BuildMasterDynamicListVariableType
{
    public override IAsyncEnumerable<string> EnumerateListValuesAsync(VariableTemplateContext context)
    {
        // The role query is issued when this method is called; the projection runs lazily as the
        // caller enumerates, and ToAsyncEnumerable only adapts it to the async return type.
        return DB.ServerRoles_GetServerRoles()
            .Select(r => r.ServerRole_Name)
            .ToAsyncEnumerable();
    }
    public override RichDescription GetDescription()
    {
        return new("All server roles configured in BuildMaster");
    }
}
