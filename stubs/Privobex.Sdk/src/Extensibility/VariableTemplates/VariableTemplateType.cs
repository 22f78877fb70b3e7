// Replacement for the maker's SDK library: only the members this product calls.
using Privobex.Documentation;

namespace Privobex.Extensibility.VariableTemplates;

/// <summary>A kind of variable value the product can offer to pick from.</summary>
public abstract class VariableTemplateType
{
    protected VariableTemplateType()
    {
    }

    /// <summary>The type of a variable that holds a value as entered (no list to pick from).</summary>
    public static VariableTemplateType Constant { get; } = new ConstantVariableType();

    public virtual RichDescription GetDescription() => new RichDescription(this.GetType().Name);

    private sealed class ConstantVariableType : VariableTemplateType
    {
        public override RichDescription GetDescription() => new RichDescription("Constant");
    }
}
