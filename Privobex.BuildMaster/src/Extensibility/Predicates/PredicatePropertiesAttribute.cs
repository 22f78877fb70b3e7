namespace Privobex.BuildMaster.Extensibility.Predicates;

/// <summary>
/// Names a predicate and describes it, as the predicate pickers list it.
/// </summary>
[AttributeUsage(AttributeTargets.Class, AllowMultiple = false)]
public sealed class PredicatePropertiesAttribute : ExtensionPropertiesAttribute
{
    public PredicatePropertiesAttribute(string name, string description)
        : base(name, description)
    {
    }
}
