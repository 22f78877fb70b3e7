// Replacement for the maker's SDK library: only the members this product calls.
using Privobex.Documentation;

namespace Privobex.Extensibility.VariableTemplates;

/// <summary>A kind of variable value the product can offer to pick from.</summary>
public abstract class VariableTemplateType
{
    protected VariableTemplateType()
    {
    }

    public virtual RichDescription GetDescription() => new RichDescription(this.GetType().Name);
}
