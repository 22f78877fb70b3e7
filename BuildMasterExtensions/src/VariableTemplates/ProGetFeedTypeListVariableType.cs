/*
 * Offers the ProGet feed type names from ProGetClientExtensions.GetFeedTypes as the values of a
 * dynamic list variable.
 */
using System.Collections.Generic;
using System.ComponentModel;
using Privobex.BuildMaster.Extensibility.VariableTemplates;
using Privobex.Documentation;
using Privobex.Extensibility.VariableTemplates;
using Privobex.Serialization;

namespace Privobex.BuildMaster.Extensibility.VariableTemplates;

[DisplayName("Feed Types")]
[Description("Feed types available in ProGet")]
[Category("ProGet")]
public sealed class ProGetFeedTypeListVariableType : BuildMasterDynamicListVariableType
{
    public override IAsyncEnumerable<string> EnumerateListValuesAsync(VariableTemplateContext context)
    {
        // The context argument is not used; the names are wrapped as they are, in the order
        // GetFeedTypes yields them.
        return ProGetClientExtensions.GetFeedTypes().ToAsyncEnumerable();
    }
    public override RichDescription GetDescription()
    {
        return new("Feed types");
    }
}
