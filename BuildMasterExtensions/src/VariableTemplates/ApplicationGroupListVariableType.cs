/*
 * Lists the name of each application group from DB as the values of a dynamic list variable, with
 * no filter and a fixed description.
 */
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using Privobex.BuildMaster.Data;
using Privobex.BuildMaster.Extensibility.VariableTemplates;
using Privobex.Documentation;
using Privobex.Extensibility.VariableTemplates;

namespace Privobex.BuildMaster.Extensibility.VariableTemplates;

[DisplayName("Application Groups")]
[Description("Application groups configured in BuildMaster")]
[Category("Applications")]
public sealed class ApplicationGroupListVariableType : BuildMasterDynamicListVariableType
{
    public override IAsyncEnumerable<string> EnumerateListValuesAsync(VariableTemplateContext context)
    {
        // The query runs when the method is called, and the names are wrapped in the order DB
        // returns them.
        return DB.ApplicationGroups_GetApplicationGroups().Select(a => a.ApplicationGroup_Name).ToAsyncEnumerable();
    }
    public override RichDescription GetDescription()
    {
        return new RichDescription("Application groups.");
    }
}
