// Replacement for the maker's SDK library: only the members this product calls.
using Privobex.ExecutionEngine;
using Privobex.Web.Controls;

namespace Privobex.Extensibility.VariableTemplates;

/// <summary>A variable whose allowed values are listed at run time (applications, feeds, servers, ...).</summary>
public abstract class DynamicListVariableType : VariableTemplateType
{
    public abstract IAsyncEnumerable<string> EnumerateListValuesAsync(VariableTemplateContext context);

    /// <summary>How a chosen value is shown; null shows the value's text.</summary>
    public virtual ISimpleControl CreateRenderer(RuntimeValue value, VariableTemplateContext context) => null;
}
